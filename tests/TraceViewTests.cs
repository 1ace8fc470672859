using Model;
using UnityEngine;
using Xunit;

// Jobs 7 to 16 from the start: each trace view shows its trace on the sample.
public class TraceViewTests {
    const string Menu = "MainCanvas/Drawer/Container/MenuContainer/MenuToggle(Clone)";
    const string UI = "MainCanvas/UseCaseUI/";

    // Selects a use case, stops the clock and seeks to each time in turn, dumping path there.
    static string At(int useCase, string path, params float[] times) {
        var commands = new List<string> { "frames 10", "drag " + UI + "SpeedSlider 0" };
        if (useCase >= 0) commands.AddRange(new[] { "click " + Menu + "[" + useCase + "]", "frames 15" });
        foreach (var t in times) commands.AddRange(new[] { "drag " + UI + "TimeSlider " + t / 20, "frames 2", "dump " + path });
        return Player.Run(commands.ToArray());
    }

    static string F(string output, string path, string field, int nth = 0) { return Player.Field(Player.Line(output, path, nth), field); }

    [Fact]
    public void CarsAndPeopleMoveBetweenSteps() {
        var output = At(-1, "MainNodeView", 5, 5.5f, 17.5f);
        Assert.Equal("(-4, 0, -2)", F(output, "MainNodeView/x-cars/c-1", "pos"));
        Assert.Equal("(-3.5, 0, -2)", F(output, "MainNodeView/x-cars/c-1", "pos", 1));
        Assert.Equal("(0, 350, 0)", F(output, "MainNodeView/x-cars/c-3", "rot", 2));
        Assert.Contains("\nMainNodeView/x-people/p-1/Move ", output);
        Assert.Contains("\nMainNodeView/x-people/p-1/Static ", output);
        Assert.DoesNotContain("\nMainNodeView/x-people/p-2/Move ", output.Substring(0, output.IndexOf("clipboard")));
    }

    [Fact]
    public void LinesDrawCirclesAndLinesWithDashesAndArrows() {
        var output = At(0, "MainNodeView/x-uc-lines", 5);
        var gl = output.Split('\n').Where(l => l.StartsWith("GL ")).ToList();
        Assert.Equal(new[] {
            "GL QUADS color=(1, 0, 0, 1) vertices=48", "GL QUADS color=(1, 0, 0, 1) vertices=48", "GL QUADS color=(1, 0, 0, 1) vertices=4",
            "GL LINES color=(0, 0.627, 1, 1) vertices=48", "GL LINES color=(0, 0.627, 1, 1) vertices=48",
            "GL QUADS color=(0, 0.627, 1, 1) vertices=4", "GL QUADS color=(0, 0.627, 1, 1) vertices=4" }, gl.Take(7));
        Assert.StartsWith("GL LINES color=(0, 0.627, 1, 1) vertices=", gl[7]);
    }

    [Fact]
    public void ColoursTintObjectsAndGroupsWhileTheirSpanLasts() {
        var output = At(1, "MainNodeView/x-cars", 5, 7, 9);
        Assert.Equal("(1, 0.502, 0, 1)", F(output, "MainNodeView/x-cars/c-1", "color"));
        Assert.Equal("(1, 1, 1, 1)", F(output, "MainNodeView/x-cars/c-2", "color"));
        Assert.Equal("(1, 1, 1, 1)", F(output, "MainNodeView/x-cars/c-1", "color", 1));
        Assert.All(new[] { 1, 2, 3 }, i => Assert.Equal("(0, 1, 0, 1)", F(output, "MainNodeView/x-cars/c-" + i, "color", 2)));
    }

    [Fact]
    public void IconRowsFollowTheirObjectsAndLeaveWithTheView() {
        var output = Player.Run("frames 2", "drag " + UI + "SpeedSlider 0", "click " + Menu + "[2]", "frames 15",
            "drag " + UI + "TimeSlider 0.15", "frames 2", "dump MainCanvas/IconsConatiner",
            "drag " + UI + "TimeSlider 0.56", "frames 2", "dump MainCanvas/IconsConatiner",
            "mouse 0 0", "frames 1", "button 1 down", "mouse 500 0", "frames 2", "dump MainCanvas/IconsConatiner");
        Assert.Equal("(20, 0)", F(output, "MainCanvas/IconsConatiner/Icons c1/Icon-2", "anchoredPosition"));
        Assert.Equal("16x16", F(output, "MainCanvas/IconsConatiner/Icons c1/Icon-1", "texture", 1));
        Assert.DoesNotContain("Icons c1/Icon-2", output.Substring(output.IndexOf("clipboard")));
        Assert.Contains("\nMainCanvas/IconsConatiner/Icons p1/Icon-2 ", output);
        var last = output.Substring(output.LastIndexOf("\nMainCanvas/IconsConatiner "));
        Assert.DoesNotContain("Icons ", last);
    }

    [Fact]
    public void BarsStackByValueAndTheChartRedrawsItsState() {
        var bars = At(2, "MainCanvas", 3);
        Assert.Contains(bars.Split('\n'), l => l.StartsWith("MainCanvas/BarsView(Clone)") && l.Contains("sizeDelta=(20, 20) color=(0, 1, 0, 1)"));
        var chart = At(3, "MainCanvas/ChartsContainer", 1, 6, 15);
        var bar = "MainCanvas/ChartsContainer/ChartView(Clone)/Bar-1-Value-0";
        Assert.Equal("(40, 40)", F(chart, bar, "sizeDelta"));
        Assert.Equal("(40, 80)", F(chart, bar, "sizeDelta", 1));
        Assert.Equal("\"B\"", F(chart, "MainCanvas/ChartsContainer/ChartView(Clone)/XLabel(Clone)[1]", "text"));
        Assert.Equal("\"10\"", F(chart, "MainCanvas/ChartsContainer/ChartView(Clone)/MaxValue/Text", "text"));
        Assert.DoesNotContain("ChartView", chart.Substring(chart.LastIndexOf("\nMainCanvas/ChartsContainer ")));
    }

    [Fact]
    public void AnimIconsMoveFromOneObjectTowardTheOther() {
        var output = At(4, "MainCanvas", 3, 6);
        Assert.NotEqual(F(output, "MainCanvas/Anim Icon c1c2", "anchors"), F(output, "MainCanvas/Anim Icon c1c2", "anchors", 1));
        Assert.NotEqual(F(output, "MainCanvas/Icon-1", "anchors"), F(output, "MainCanvas/Icon-1", "anchors", 1));
        Assert.Equal("16x16", F(output, "MainCanvas/Anim Icon c1c2/Icon-1", "texture"));
    }

    [Fact]
    public void TrafficLightsGlowByPhaseAndFlashGreen() {
        var output = At(-1, "MainNodeView/x-lights/Lamps", 2, 4.5f, 6);
        Assert.EndsWith("red (Instance)\" color=(1, 1, 1, 1) emission=(1, 0, 0, 1) material=\"traffic light yellow (Instance)\" color=(1, 1, 1, 1) emission=(0, 0, 0, 1) material=\"traffic light green (Instance)\" color=(1, 1, 1, 1) emission=(0, 0, 0, 1)",
            Player.Line(output, "MainNodeView/x-lights/Lamps").Trim());
        Assert.Contains("emission=(1, 0.8, 0, 1)", Player.Line(output, "MainNodeView/x-lights/Lamps", 1));
        Assert.EndsWith("emission=(0, 1, 0, 1)", Player.Line(output, "MainNodeView/x-lights/Lamps", 2).Trim());
        var flashing = Player.Run("frames 2", "drag " + UI + "TimeSlider 0.42", "frames 15", "dump MainNodeView/x-lights/Lamps", "frames 15", "dump MainNodeView/x-lights/Lamps");
        var green = new[] { 0, 1 }.Select(i => Player.Line(flashing, "MainNodeView/x-lights/Lamps", i).Trim().EndsWith("emission=(0, 1, 0, 1)")).ToList();
        Assert.NotEqual(green[0], green[1]);
    }

    [Fact]
    public void TheGridIsRepeatedWithItsBuildingsReplacedAndSwappedPerUseCase() {
        var output = Player.Run("frames 2", "dump MainNodeView/x-grid-container", "click " + Menu + "[3]", "frames 2", "dump MainNodeView/x-grid-container");
        Assert.Equal("(20, 0, 20)", F(output, "MainNodeView/x-grid-container/grid-0/CityGrid(Clone)[3]", "pos"));
        Assert.Contains("\nMainNodeView/x-grid-container/grid-0/CityGrid(Clone)[3]/MadridGridRectangle10(Clone) pos=(0, 0.1, 0)", output);
        Assert.DoesNotContain("Building-", output.Substring(0, output.IndexOf("clipboard")));
        Assert.Contains("\nMainNodeView/x-grid-container/grid-1/Building-sq_02 ", output);
        Assert.DoesNotContain("grid-0", output.Substring(output.IndexOf("clipboard")));
    }

    [Fact]
    public void AnUpperCasePrefixFromAToZTintsItsWholeGroup() {
        var car = new GameObject("z-1");
        car.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("paint") };
        car.AddComponent<Selectable>();
        InstantiateUtil.RegisterView(car, "z", "1");
        var node = new ColorTraceNode();
        node.currentChanges.Add(new ColorChange { idPreffix = "Z", hexColor = "#00ff00" });
        new GameObject("colors").AddComponent<ColorTraceView>().node = node;
        Engine.Frame();
        Assert.Equal(Color.green, car.GetComponent<MeshRenderer>().sharedMaterials[0].color);
        node.currentChanges.Clear();
        Engine.Frame();
        Assert.Equal(Color.white, car.GetComponent<MeshRenderer>().sharedMaterials[0].color);
    }
}
