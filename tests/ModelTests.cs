/*
 * Tests the model without the player: loading the sample through Main.Load, saving it, the clock,
 * trace loading and selection. The Sample helpers find nodes by id, select a use case and poll the
 * load threads until they finish. Parallel runs are switched off for the assembly, because tests
 * set UnityEngine.Time.time and overwrite the sample through Save, and two tests at once could see
 * each other's values.
 */
using Model;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The model as the program joins it: Main.Load of the sample, selection,
// the clock through MainNode.time, waiting for the load thread.
public static class Sample {
    public static MainNode Load() { return Main.Load().mainNode; }

    /// <summary>
    /// A depth-first search through childs and then exclusiveChilds, either of which may be null.
    /// The first match wins, and null means no node has that id.
    /// </summary>
    public static Node Find(Node node, string id) {
        if (node.id == id) return node;
        foreach (var list in new[] { node.childs, node.exclusiveChilds })
            if (list != null)
                foreach (var child in list) {
                    var found = Find(child, id);
                    if (found != null) return found;
                }
        return null;
    }

    // Waits for the load threads as MainNodeView.Update does.
    public static void Wait(MainNode main) {
        // Polls up to 500 times, 10 ms apart, for about five seconds in all, and fails the test if
        // loading hasn't finished by then.
        for (int i = 0; i < 500 && main.isLoading; i++) {
            // Each pass gives finished traces a chance to be removed before isLoading is read
            // again, and the sleep is skipped once it turns false.
            main.RemoveLoadedTraces();
            if (main.isLoading) Thread.Sleep(10);
        }
        Assert.False(main.isLoading);
    }

    public static T Select<T>(MainNode main, string useCase, string id) where T : Node {
        // Selecting a use case can start trace loads, so the wait comes before the lookup. The
        // cast throws if the node is of another type.
        main.selectedChild = Find(main, useCase);
        Wait(main);
        return (T)Find(main, id);
    }

    public static void Wait(TraceNode node) {
        // Unlike the MainNode wait, this one doesn't fail on a timeout; callers check isLoaded
        // themselves where it matters.
        for (int i = 0; i < 500 && node.isLoading; i++) Thread.Sleep(10);
    }

    // A trace node of the test's own file, loaded.
    public static T Own<T>(string ext, Action<BinaryWriter> write, string xml = null) where T : TraceNode, new() {
        // A new Guid in the name keeps the files of different tests apart.
        var file = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid() + "." + ext);
        // XML text takes priority over the writer, so XML callers pass null for write.
        if (xml != null) File.WriteAllText(file, xml);
        else using (var w = new BinaryWriter(File.Create(file))) write(w);
        // src is relative to Main.dataPath, and the duration of 20 matches the sample's.
        var node = new T { src = Path.GetRelativePath(Main.dataPath, file), duration = 20 };
        node.Load();
        Wait(node);
        return node;
    }
}

public class LoadTests {
    [Fact]
    public void LoadReadsTheSceneTree() {
        var main = Sample.Load();
        Assert.Equal(20, main.duration);
        // The root's children come in file order, and each one points back to the root as its
        // parent.
        Assert.Equal(new[] { "grid-container", "cars", "people", "lights" }, main.childs.Select(c => c.id));
        Assert.All(main.childs, c => Assert.Same(main, c.parent));
        Assert.All(main.exclusiveChilds, c => Assert.True(c.isExclusive && c.parent == main));
        Assert.IsType<TrafficNode>(main.childs[1]);
        Assert.Equal("grid-0", main.childs[0].selectedChildId);
        Assert.True(Sample.Find(main, "deeper").hasExclusiveChilds);
    }

    [Fact]
    public void IconsAndLineStylesAreFoundThroughParents() {
        var leaf = Sample.Find(Sample.Load(), "leaf-a");
        // leaf-a finds its icons and line styles through its ancestors, and an unknown id such as
        // 99 throws instead of giving null.
        Assert.Equal(16, leaf.GetIcon(1).texture.width);
        Assert.Equal(0.5f, leaf.GetIcon(2).scaleX);
        Assert.False(leaf.GetLineParams(2).isContinious);
        Assert.Equal(new Color32(255, 0, 0, 255), (Color32)leaf.GetLineParams(1).color);
        Assert.Throws<MetisException>(() => leaf.GetIcon(99));
        Assert.Throws<MetisException>(() => leaf.GetLineParams(99));
    }
}

public class SaveTests {
    static IEnumerable<string> Tree(Node n) {
        // Writes one line per node, in the same depth-first order as Find, so two trees can be
        // compared line by line.
        yield return n.GetType().Name + " " + n.id + " " + n.label + " " + n.parent?.id + " " + n.isSelected + " " + n.viewType;
        foreach (var list in new[] { n.childs, n.exclusiveChilds })
            if (list != null) foreach (var c in list) foreach (var line in Tree(c)) yield return line;
    }

    [Fact]
    public void SaveWritesWhatLoadReadsBack() {
        var first = Main.Load();
        var copy = Path.GetTempFileName();
        // Saving to a temp file lets the test check the written XML first. The bare Save below
        // writes where the next Main.Load reads, and the reload is compared against it.
        first.Save(copy);
        Assert.Contains("xsi:type=\"ChartTraceNode\"", File.ReadAllText(copy));
        first.Save();
        var second = Main.Load();
        Assert.Equal(Tree(first.mainNode), Tree(second.mainNode));
        Assert.Equal(first.mainNode.GetLineParams(2).dash, second.mainNode.GetLineParams(2).dash);
        Assert.Equal("#ff0000,#0000ff", ((ChartTraceNode)Sample.Find(second.mainNode, "chart")).hexColors);
        // Malformed colours are left out, and a chart with no x labels writes none.
        ((ChartTraceNode)Sample.Find(second.mainNode, "chart"))._xLabels = null;
        ((BarsTraceNode)Sample.Find(second.mainNode, "bars")).hexColors = "#00ff00,#zzzzzz";
        second.Save(copy);
        var saved = File.ReadAllText(copy);
        Assert.Contains("hexColors=\"#00ff00\"", saved);
        Assert.DoesNotContain("xLabels", saved);
    }
}

public class ClockTests {
    [Fact]
    public void PlayPauseAndSeekSetTheStartOfTheClock() {
        var main = Sample.Load();
        var changes = new List<bool>();
        main.isPlayingChange.AddListener(changes.Add);
        UnityEngine.Time.time = 10;
        // Play(4) at Time.time 10 sets startTime to 10 − 4 = 6, so the clock reads 4.
        main.Play(4);
        Assert.Equal(6, main.startTime);
        main.Pause();
        main.time = 7;
        UnityEngine.Time.time = 20;
        // After the seek to 7, Play at Time.time 20 sets startTime to 20 − 7 = 13.
        main.Play();
        Assert.Equal(13, main.startTime);
        Assert.Equal(new[] { true, false, true }, changes);
    }

    [Fact]
    public void TimeReachesSelectedTimeObjectsOnly() {
        var main = Sample.Load();
        main.isSelected = true;
        Sample.Wait(main);
        var lights = (LightsNode)Sample.Find(main, "lights");
        var lines = (LineTraceNode)Sample.Find(main, "lines");
        // At 4.5 the cars are on step 4, one step per second. lines was never selected, so its own
        // time stays at 0.
        main.time = 4.5f;
        Assert.Equal("yellow", lights.phase);
        Assert.Equal(0, lines.time);
        Assert.Equal(4, ((TrafficNode)Sample.Find(main, "cars")).stepIndex);
    }

    [Fact]
    public void TimeNodeWrapsAtItsDuration() {
        var node = new TimeNode { duration = 10 };
        // 25 wraps to 25 − 2·10 = 5, while a negative time is kept as it is, not wrapped.
        node.time = 25;
        Assert.Equal(5, node.time);
        node.time = -1;
        Assert.Equal(-1, node.time);
    }

    [Fact]
    public void LoadingCountsEachTraceOnce() {
        var main = Sample.Load();
        var states = new List<bool>();
        main.isLoadingChange.AddListener(states.Add);
        var lines = (TraceNode)Sample.Find(main, "lines");
        var colors = (TraceNode)Sample.Find(main, "colors");
        // Adding lines twice and removing it twice counts it only once, so loading stays on until
        // colors is done too.
        main.AddTrace(lines);
        main.AddTrace(lines);
        main.AddTrace(colors);
        Sample.Wait(lines);
        main.RemoveTrace(lines);
        main.RemoveTrace(lines);
        Assert.True(main.isLoading);
        Sample.Wait(main);
        Assert.True(colors.isLoaded);
        // Adding a trace that has already loaded starts no new load, so isLoadingChange fired only
        // once each way.
        main.AddTrace(colors);
        Assert.Equal(new[] { true, false }, states);
    }
}

public class SelectionTests {
    [Fact]
    public void SelectedChildIdsSelectListedChildrenOrAll() {
        var main = Sample.Load();
        // With the root selected, every child is selected; selecting a use case then picks only
        // its listed children.
        main.isSelected = true;
        Assert.All(main.childs, c => Assert.True(c.isSelected));
        var bars = Sample.Select<BarsTraceNode>(main, "uc-icons", "bars");
        Assert.True(bars.isSelected && Sample.Find(main, "icons").isSelected);
        Assert.False(Sample.Find(main, "chart").isSelected);
    }

    [Fact]
    public void AnExclusiveSelectionDeselectsTheOneBefore() {
        var main = Sample.Load();
        var selected = new List<string>();
        main.selectedChildChange.AddListener((p, c) => selected.Add(c?.id));
        var icons = Sample.Select<IconsTraceNode>(main, "uc-icons", "icons");
        // Selecting uc-anim deselects uc-icons and its icons trace along with it, and the listener
        // is told the new child each time.
        Sample.Select<Node>(main, "uc-anim", "anim-icons");
        Assert.False(icons.isSelected || Sample.Find(main, "uc-icons").isSelected);
        Assert.Equal(new[] { "uc-icons", "uc-anim" }, selected);
        var more = Sample.Find(main, "uc-more");
        more.selectedChildId = "deeper";
        // An id that matches no child is ignored, and the earlier choice stays.
        more.selectedChildId = "no-such-id";
        Assert.Equal("deeper", more.selectedChildId);
    }

    [Fact]
    public void DefaultsHideWhileANodeDisablesThem() {
        var main = Sample.Load();
        main.isSelected = true;
        var cars = Sample.Find(main, "cars");
        // uc-chart hides the default nodes cars and people, but lights stays shown.
        Sample.Select<Node>(main, "uc-chart", "chart");
        Assert.False(cars.isSelected || Sample.Find(main, "people").isSelected);
        Assert.True(Sample.Find(main, "lights").isSelected);
        // Clearing the selection brings the defaults back and leaves the disable counter at zero.
        main.selectedChild = null;
        Assert.True(cars.isSelected);
        Assert.Equal(0, main.disableDefaultCount);
        // A root with no selectedChildIds has no defaults to bring back.
        var bare = new MainNode { childs = new[] { new Node { id = "d", isDefault = true } } };
        bare.disableDefaultCount = 1;
        bare.disableDefaultCount = 0;
        Assert.False(bare.childs[0].isSelected);
    }

    [Fact]
    public void TheGridFollowsTheSelectedUseCase() {
        var main = Sample.Load();
        var grid = Sample.Find(main, "grid-container");
        // The grid switches to grid-1 for uc-chart and to grid-0 for uc-icons, and falls back to
        // grid-0 when nothing is selected.
        Sample.Select<Node>(main, "uc-chart", "chart");
        Assert.Equal("grid-1", grid.selectedChildId);
        Sample.Select<Node>(main, "uc-icons", "icons");
        Assert.Equal("grid-0", grid.selectedChildId);
        Sample.Select<Node>(main, "uc-chart", "chart");
        main.selectedChild = null;
        Assert.Equal("grid-0", grid.selectedChildId);
    }
}
