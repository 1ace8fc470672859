/*
 * These tests check the trace views in two ways. Most of them run scripted sessions through
 * Player.Run, using commands such as frames, drag, click, dump, mouse and button, then read one
 * field from a dumped line with Player.Line and Player.Field. The At helper does the usual setup:
 * it stops playback, can pick a use case, then seeks and dumps at each time. The last tests skip
 * scripts: they build objects and trace nodes directly and step Engine.Frame, so each one must
 * destroy what it makes.
 */
using Model;
using UnityEngine;
using Xunit;

// From the start: each trace view shows its trace on the sample.
public class TraceViewTests {
    /// <summary>
    /// Scripts add a bracketed index to this path to click the menu toggle clone at that position.
    /// </summary>
    const string Menu = "MainCanvas/Drawer/Container/MenuContainer/MenuToggle(Clone)";
    const string UI = "MainCanvas/UseCaseUI/";

    // Selects a use case, stops the clock and seeks to each time in turn, dumping path there.
    static string At(int useCase, string path, params float[] times) {
        // The ten frames let the scene settle. A speed of 0 stops the clock, so later values come
        // only from the time slider.
        var commands = new List<string> { "frames 10", "drag " + UI + "SpeedSlider 0" };
        // A negative useCase skips the click and keeps the default use case. The 15 frames give
        // the chosen one time to load.
        if (useCase >= 0) commands.AddRange(new[] { "click " + Menu + "[" + useCase + "]", "frames 15" });
        // Times map onto the slider as t / 20, so time 5 drags it to 0.25. Two frames pass before
        // each dump, so the n-th dump of path matches the n-th time.
        foreach (var t in times) commands.AddRange(new[] { "drag " + UI + "TimeSlider " + t / 20, "frames 2", "dump " + path });
        return Player.Run(commands.ToArray());
    }

    /// <summary>
    /// Only the line of the nth dump of path is read, in script order, so nth 1 means the second
    /// time passed to At.
    /// </summary>
    static string F(string output, string path, string field, int nth = 0) { return Player.Field(Player.Line(output, path, nth), field); }

    [Fact]
    public void CarsAndPeopleMoveBetweenSteps() {
        // Dumps are taken at times 5, 5.5 and 17.5, which are nth 0, 1 and 2 below.
        var output = At(-1, "MainNodeView", 5, 5.5f, 17.5f);
        Assert.Equal("(-4, 0, -2)", F(output, "MainNodeView/x-cars/c-1", "pos"));
        // In half a time unit, c-1 moves 0.5 along x.
        Assert.Equal("(-3.5, 0, -2)", F(output, "MainNodeView/x-cars/c-1", "pos", 1));
        Assert.Equal("(0, 350, 0)", F(output, "MainNodeView/x-cars/c-3", "rot", 2));
        Assert.Contains("\nMainNodeView/x-people/p-1/Move ", output);
        Assert.Contains("\nMainNodeView/x-people/p-1/Static ", output);
        // Only the text before the first "clipboard" in the output is searched, so p-2 may show a
        // Move entry after that point.
        Assert.DoesNotContain("\nMainNodeView/x-people/p-2/Move ", output.Substring(0, output.IndexOf("clipboard")));
    }

    [Fact]
    public void LinesDrawCirclesAndLinesWithDashesAndArrows() {
        var output = At(0, "MainNodeView/x-uc-lines", 5);
        // Only the immediate-mode draw lines are kept, in the order they were dumped.
        var gl = output.Split('\n').Where(l => l.StartsWith("GL ")).ToList();
        Assert.Equal(new[] {
            "GL QUADS color=(1, 0, 0, 1) vertices=48", "GL QUADS color=(1, 0, 0, 1) vertices=48", "GL QUADS color=(1, 0, 0, 1) vertices=4",
            "GL LINES color=(0, 0.627, 1, 1) vertices=48", "GL LINES color=(0, 0.627, 1, 1) vertices=48",
            "GL QUADS color=(0, 0.627, 1, 1) vertices=4", "GL QUADS color=(0, 0.627, 1, 1) vertices=4" }, gl.Take(7));
        // Only the colour of the eighth draw is checked, not its vertex count.
        Assert.StartsWith("GL LINES color=(0, 0.627, 1, 1) vertices=", gl[7]);
    }

    [Fact]
    public void ColoursTintObjectsAndGroupsWhileTheirSpanLasts() {
        // Times 5, 7 and 9. c-1 is orange at 5 and back to white at 7, while c-2 stays white at 5.
        var output = At(1, "MainNodeView/x-cars", 5, 7, 9);
        Assert.Equal("(1, 0.502, 0, 1)", F(output, "MainNodeView/x-cars/c-1", "color"));
        Assert.Equal("(1, 1, 1, 1)", F(output, "MainNodeView/x-cars/c-2", "color"));
        Assert.Equal("(1, 1, 1, 1)", F(output, "MainNodeView/x-cars/c-1", "color", 1));
        // At time 9, cars 1 to 3 are all green at once.
        Assert.All(new[] { 1, 2, 3 }, i => Assert.Equal("(0, 1, 0, 1)", F(output, "MainNodeView/x-cars/c-" + i, "color", 2)));
    }

    [Fact]
    public void IconRowsFollowTheirObjectsAndLeaveWithTheView() {
        // The slider values 0.15 and 0.56 mean times 3 and 11.2. The session ends by holding
        // button 1 and moving the mouse 500 pixels across, then dumping the icons again.
        var output = Player.Run("frames 2", "drag " + UI + "SpeedSlider 0", "click " + Menu + "[2]", "frames 15",
            "drag " + UI + "TimeSlider 0.15", "frames 2", "dump MainCanvas/IconsConatiner",
            "drag " + UI + "TimeSlider 0.56", "frames 2", "dump MainCanvas/IconsConatiner",
            "mouse 0 0", "frames 1", "button 1 down", "mouse 500 0", "frames 2", "dump MainCanvas/IconsConatiner");
        // c1's second icon sits 20 to the right of its row's origin.
        Assert.Equal("(20, 0)", F(output, "MainCanvas/IconsConatiner/Icons c1/Icon-2", "anchoredPosition"));
        Assert.Equal("16x16", F(output, "MainCanvas/IconsConatiner/Icons c1/Icon-1", "texture", 1));
        // Only the text after the first "clipboard" is searched here.
        Assert.DoesNotContain("Icons c1/Icon-2", output.Substring(output.IndexOf("clipboard")));
        Assert.Contains("\nMainCanvas/IconsConatiner/Icons p1/Icon-2 ", output);
        // Only the last dump of the container is examined, the one taken after the mouse drag.
        var last = output.Substring(output.LastIndexOf("\nMainCanvas/IconsConatiner "));
        Assert.DoesNotContain("Icons ", last);
    }

    [Fact]
    public void BarsStackByValueAndTheChartRedrawsItsState() {
        // At time 3, use case 2 shows a 20 by 20 green bar.
        var bars = At(2, "MainCanvas", 3);
        Assert.Contains(bars.Split('\n'), l => l.StartsWith("MainCanvas/BarsView(Clone)") && l.Contains("sizeDelta=(20, 20) color=(0, 1, 0, 1)"));
        // Chart dumps are taken at times 1, 6 and 15.
        var chart = At(3, "MainCanvas/ChartsContainer", 1, 6, 15);
        var bar = "MainCanvas/ChartsContainer/ChartView(Clone)/Bar-1-Value-0";
        Assert.Equal("(40, 40)", F(chart, bar, "sizeDelta"));
        // Between times 1 and 6 the bar keeps its width, and its height goes from 40 to 80.
        Assert.Equal("(40, 80)", F(chart, bar, "sizeDelta", 1));
        Assert.Equal("\"B\"", F(chart, "MainCanvas/ChartsContainer/ChartView(Clone)/XLabel(Clone)[1]", "text"));
        Assert.Equal("\"10\"", F(chart, "MainCanvas/ChartsContainer/ChartView(Clone)/MaxValue/Text", "text"));
        // In the final dump at time 15, no chart view is left under the container.
        Assert.DoesNotContain("ChartView", chart.Substring(chart.LastIndexOf("\nMainCanvas/ChartsContainer ")));
    }

    [Fact]
    public void AnimIconsMoveFromOneObjectTowardTheOther() {
        var output = At(4, "MainCanvas", 3, 6);
        // The anchors of the moving icon, and of Icon-1, differ between times 3 and 6.
        Assert.NotEqual(F(output, "MainCanvas/Anim Icon c1c2", "anchors"), F(output, "MainCanvas/Anim Icon c1c2", "anchors", 1));
        Assert.NotEqual(F(output, "MainCanvas/Icon-1", "anchors"), F(output, "MainCanvas/Icon-1", "anchors", 1));
        Assert.Equal("16x16", F(output, "MainCanvas/Anim Icon c1c2/Icon-1", "texture"));
    }

    [Fact]
    public void TrafficLightsGlowByPhaseAndFlashGreen() {
        // At times 2, 4.5 and 6 the lamps glow red, then yellow, then green. The other two lamps
        // give no emission.
        var output = At(-1, "MainNodeView/x-lights/Lamps", 2, 4.5f, 6);
        Assert.EndsWith("red (Instance)\" color=(1, 1, 1, 1) emission=(1, 0, 0, 1) material=\"traffic light yellow (Instance)\" color=(1, 1, 1, 1) emission=(0, 0, 0, 1) material=\"traffic light green (Instance)\" color=(1, 1, 1, 1) emission=(0, 0, 0, 1)",
            Player.Line(output, "MainNodeView/x-lights/Lamps").Trim());
        Assert.Contains("emission=(1, 0.8, 0, 1)", Player.Line(output, "MainNodeView/x-lights/Lamps", 1));
        Assert.EndsWith("emission=(0, 1, 0, 1)", Player.Line(output, "MainNodeView/x-lights/Lamps", 2).Trim());
        // The speed slider is not set to 0 here, so time keeps running. Two dumps taken 15 frames
        // apart after seeking to 0.42 catch the green lamp in different states.
        var flashing = Player.Run("frames 2", "drag " + UI + "TimeSlider 0.42", "frames 15", "dump MainNodeView/x-lights/Lamps", "frames 15", "dump MainNodeView/x-lights/Lamps");
        var green = new[] { 0, 1 }.Select(i => Player.Line(flashing, "MainNodeView/x-lights/Lamps", i).Trim().EndsWith("emission=(0, 1, 0, 1)")).ToList();
        Assert.NotEqual(green[0], green[1]);
    }

    [Fact]
    public void TheGridIsRepeatedWithItsBuildingsReplacedAndSwappedPerUseCase() {
        // The grid is dumped for the default use case first, then again after use case 3 is
        // clicked.
        var output = Player.Run("frames 2", "dump MainNodeView/x-grid-container", "click " + Menu + "[3]", "frames 2", "dump MainNodeView/x-grid-container");
        Assert.Equal("(20, 0, 20)", F(output, "MainNodeView/x-grid-container/grid-0/CityGrid(Clone)[3]", "pos"));
        Assert.Contains("\nMainNodeView/x-grid-container/grid-0/CityGrid(Clone)[3]/MadridGridRectangle10(Clone) pos=(0, 0.1, 0)", output);
        // No buildings are placed before the "clipboard" text, and grid-0 is gone after it.
        Assert.DoesNotContain("Building-", output.Substring(0, output.IndexOf("clipboard")));
        Assert.Contains("\nMainNodeView/x-grid-container/grid-1/Building-sq_02 ", output);
        Assert.DoesNotContain("grid-0", output.Substring(output.IndexOf("clipboard")));
    }

    [Fact]
    public void AnUpperCasePrefixFromAToZTintsItsWholeGroup() {
        // The object is registered under group "z" with id "1", and its name follows that id.
        var car = new GameObject("z-1");
        car.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("paint") };
        car.AddComponent<Selectable>();
        InstantiateUtil.RegisterView(car, "z", "1");
        var node = new ColorTraceNode();
        // An upper-case prefix with no id tints every registered object in the group, here z-1.
        node.currentChanges.Add(new ColorChange { idPreffix = "Z", hexColor = "#00ff00" });
        new GameObject("colors").AddComponent<ColorTraceView>().node = node;
        Engine.Frame();
        Assert.Equal(Color.green, car.GetComponent<MeshRenderer>().sharedMaterials[0].color);
        // Once the change is cleared, the next frame puts the material back to white.
        node.currentChanges.Clear();
        Engine.Frame();
        Assert.Equal(Color.white, car.GetComponent<MeshRenderer>().sharedMaterials[0].color);
    }

    /// <summary>
    /// Creates a view of type T on its own object and attaches node to it.
    /// </summary>
    static T View<T>(Node node) where T : NodeView {
        var view = new GameObject(typeof(T).Name).AddComponent<T>();
        view.node = node;
        return view;
    }

    [Fact]
    public void TraceViewsSkipMissingObjectsAndShowTheirTracesAgainWhenEnabledAgain() {
        // Standard error is redirected so that anything logged during the frames fails the
        // empty-string check below.
        var errors = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(errors);
        // The camera sits above and behind the origin and looks down at 45 degrees.
        var camera = new GameObject("camera").AddComponent<Camera>();
        camera.transform.localPosition = new Vector3(0, 25, -25);
        camera.transform.localRotation = Quaternion.Euler(45, 0, 0);
        var canvas = new GameObject("canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<MainCanvas>();
        new GameObject("IconsConatiner").transform.SetParent(canvas.transform, false);
        var car = new GameObject("q-1");
        car.AddComponent<Selectable>();
        InstantiateUtil.RegisterView(car, "q", "1");
        var icon = new[] { new Icon { id = 1, src = "info.png" } };
        var icons = new IconsTraceNode();
        // There is no object with id 99. This change checks that a missing object is skipped
        // without an error.
        icons.currentChanges.Add(new IconsChange { id1Preffix = "q", id1 = 99 }); // no such object
        icons.currentChanges.Add(new IconsChange { id1Preffix = "q", id1 = 1 });
        var bars = new BarsTraceNode { hexColors = "#ff0000", width = 20, height = 40, maxValue = 10 };
        bars.currentChanges.Add(new BarsChange { idPreffix = "q", id = 1, values = new float[] { 1, 2 } });
        var anim = new AnimIconsTraceNode { icons = icon };
        anim.currentTraces.Add(new AnimIcon { id1Preffix = "q", id1 = 1, id2Preffix = "q", id2 = 1, iconId = 1, fullId = "q1q1" });
        var anim2 = new AnimIcons2TraceNode { icons = icon };
        anim2.currentTraces.Add(new AnimIcon2 { animId = 1, iconId = 1, id1Preffix = "q", id1 = 1 });
        var main = new GameObject("main");
        // MainNodeView's object is left inactive while the views register with the instance.
        main.SetActive(false);
        MainNodeView.instance = main.AddComponent<MainNodeView>();
        NodeView[] views = { View<IconsTraceView>(icons), View<BarsTraceView>(bars), View<AnimIconsTraceView>(anim),
            View<AnimIcons2TraceView>(anim2), View<TrafficView>(new TrafficNode { idPrefix = "t", mobileType = "Car" }) };
        Engine.Frame();
        // The views are disabled for one frame, then enabled again and given two frames to show
        // their traces.
        foreach (var view in views) view.enabled = false;
        Engine.Frame();
        foreach (var view in views) view.enabled = true;
        Engine.Frame();
        Engine.Frame();
        // The canvas children and the traffic list are captured before teardown. Cleanup comes
        // first so that a failed assert leaves no objects behind.
        var shown = canvas.transform.Cast<Transform>().Select(t => t.name).ToList();
        // The private trafficViews list is read by reflection and copied before its owner is
        // destroyed.
        var trafficViews = ((List<TrafficView>)typeof(MainNodeView).GetField("trafficViews", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MainNodeView.instance)).ToList();
        foreach (var root in new[] { camera.gameObject, canvas, car, main }.Concat(views.Select(v => v.gameObject))) UnityEngine.Object.Destroy(root);
        Engine.Frame();
        MainNodeView.instance = null;
        Console.SetError(stderr);
        Assert.Equal("", errors.ToString());
        Assert.NotNull(canvas.transform.FindChild("IconsConatiner").FindChild("Icons q1"));
        // The first three children show that the icon, the animated icon and the bars all came
        // back after re-enabling.
        Assert.Equal(new[] { "Icon-1", "Anim Icon q1q1", "BarsView(Clone)" }, shown.Take(3));
        // After being disabled and enabled, the traffic view appears in the list exactly once.
        Assert.Equal(views[4], trafficViews.Single());
    }

    [Fact]
    public void TheChartLeavesRoomForItsYLabelAndKeepsItsLabelsScale() {
        var parent = new GameObject("scaled");
        // The parent is scaled to half size so the check below can see whether the labels pick up
        // that scale.
        parent.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ChartView")).GetComponent<ChartView>();
        view.transform.SetParent(parent.transform, false);
        view.chartTraceNode = new ChartTraceNode { numBars = 3, hexColors = "#ff0000", yLabel = "cars", yLabelDistance = 18, xLabels = "A,B,C" };
        // Init runs only after chartTraceNode is set, and it builds the size and the labels from
        // that node.
        view.Init();
        // The y label band (18 + 1) and the padding on both sides, then 3 bars of 40 with gaps of 10.
        Assert.Equal(19 + 60 + 140, ((RectTransform)view.transform).sizeDelta.x);
        // Every x label keeps a scale of one, even under the half-scale parent.
        Assert.All(view.transform.Cast<Transform>().Where(t => t.name == "XLabel(Clone)"), t => Assert.Equal(Vector3.one, t.localScale));
        UnityEngine.Object.Destroy(parent);
        // One frame is stepped so the destroyed parent is actually removed before the next test.
        Engine.Frame();
    }
}
