/*
 * Checks each trace type's timing rules: which changes are current at a given time, and how spans
 * end, sort and get trimmed. The sample tests go through Sample.Load and Sample.Select and set the
 * clock on the root. Tests on their own files use Sample.Own, written as XML or binary, and set
 * the node's own time. Each binary file starts with an int record count followed by fixed records
 * written with BinaryWriter.
 */
using Model;
using Xunit;

// The traces on the sample through the model, then each trace type's rules on the tests' own
// files, from XML and from binary.
public class TraceTests {
    /// <summary>
    /// Projects each change to a string and sorts the result, so the checks don't depend on the
    /// order of currentChanges.
    /// </summary>
    static List<string> Ids<T>(IEnumerable<T> changes, Func<T, string> id) { return changes.Select(id).OrderBy(s => s).ToList(); }

    [Fact]
    public void TrafficStepsAndProgressFollowTheClock() {
        var main = Sample.Load();
        main.isSelected = true;
        Sample.Wait(main);
        var cars = (TrafficNode)Sample.Find(main, "cars");
        // At 2.5 s the cars are halfway through step 2: stepIndex holds the whole seconds and
        // progress the fraction.
        main.time = 2.5f;
        Assert.Equal(2, cars.stepIndex);
        Assert.Equal(0.5f, cars.progress);
        Assert.True(cars.isStepChanged);
        Assert.Equal(20, cars.duration);
        Assert.Equal(90, cars.steps[0].traces[0].angle);
        // 19.5 falls in the last of the 20 steps, index 19.
        main.time = 19.5f;
        Assert.Equal(19, cars.stepIndex);
    }

    [Fact]
    public void LineChangesAreCurrentWithBothEndsInclusive() {
        var main = Sample.Load();
        var lines = (LineTraceNode)Sample.Find(main, "lines");
        lines.isSelected = true;
        Sample.Wait(main);
        // At 12 both links are current. By 14 c1c2 has given way to c2 paired with prefix ' ' and
        // id -1.
        main.time = 12;
        Assert.Equal(new[] { "c1c2", "c3p1" }, Ids(lines.currentChanges, c => c.id1Preffix + c.id1 + c.id2Preffix + c.id2));
        main.time = 14;
        Assert.Equal(new[] { "c2 -1", "c3p1" }, Ids(lines.currentChanges, c => c.id1Preffix + c.id1 + c.id2Preffix + c.id2));
    }

    [Fact]
    public void BinaryLineChangesCloseOnANewStyleAndCutOffPastTheDuration() {
        var lines = Sample.Own<LineTraceNode>("bin", w => {
            // Record layout: float time, char prefix, int id, char prefix, int id, int style id.
            // BinaryWriter writes each of these ASCII chars as a single byte.
            w.Write(5);
            foreach (var (t, id, style) in new[] { (0f, 1, 1), (2f, 3, 3), (5f, 1, 2), (8f, 1, 0), (30f, 1, 1) }) {
                w.Write(t); w.Write('c'); w.Write(id); w.Write('c'); w.Write(2); w.Write(style);
            }
        });
        // At 5 the c1–c2 link moves from style 1 to style 2. The style-1 span ends at 5 and both
        // ends count, so styles 1, 2 and 3 are all current.
        lines.time = 5;
        Assert.Equal(new[] { 1, 2, 3 }, lines.currentChanges.Select(c => c.styleId).OrderBy(s => s));
        // Style 0 at 8 closes c1's link, so at 9 only the c3 link of style 3 is current.
        lines.time = 9;
        Assert.Equal(3, lines.currentChanges.Single().styleId);
    }

    [Fact]
    public void UnloadStopsALoadAndDropsWhatWasRead() {
        var file = Path.Combine(Path.GetTempPath(), "big-" + Guid.NewGuid() + ".bin");
        using (var w = new BinaryWriter(File.Create(file))) {
            // 200,000 records give the load thread plenty to read when Unload follows Load at
            // once.
            w.Write(200000);
            for (int i = 0; i < 200000; i++) { w.Write(i * 0.0001f); w.Write('c'); w.Write(i); w.Write(' '); w.Write(-1); w.Write(1); }
        }
        var lines = new LineTraceNode { src = Path.GetRelativePath(Main.dataPath, file) };
        lines.Load();
        lines.Unload();
        Sample.Wait(lines);
        Assert.False(lines.isLoaded);
        // A missing file makes Load throw at once.
        Assert.Throws<UnityEngine.UnityException>(() => new LineTraceNode { src = "missing.bin" }.Load());
        var text = Path.ChangeExtension(file, "txt");
        File.WriteAllText(text, "");
        var other = new LineTraceNode { src = Path.GetRelativePath(Main.dataPath, text) };
        // A .txt file also throws, and leaves the node not loading.
        Assert.Throws<UnityEngine.UnityException>(() => other.Load());
        Assert.False(other.isLoading);
    }

    [Fact]
    public void ColorChangesTintByIdAndByGroup() {
        var main = Sample.Load();
        var colors = Sample.Select<ColorTraceNode>(main, "uc-colors", "colors");
        main.time = 6;
        // At 6 a single change tints object c1 by its id.
        Assert.Equal("c1 #ff8000", colors.currentChanges.Single().idPreffix + colors.currentChanges.Single().id + " " + colors.currentChanges.Single().hexColor);
        main.time = 7;
        Assert.Empty(colors.currentChanges);
        main.time = 8;
        // At 8 the current change carries prefix "C", the group case.
        Assert.Equal("C", colors.currentChanges.Single().idPreffix);
    }

    [Fact]
    public void ColorSpansFromXmlAndOpenBinarySpans() {
        // The XML span from 1 to 3 is still current at its end time of 3, and its hex colour
        // becomes the int 0x102030.
        var xml = Sample.Own<ColorTraceNode>("xml", null, "<ArrayOfColorChange><ColorChange startTime=\"1\" endTime=\"3\" idPreffix=\"c\" id=\"2\" hexColor=\"#102030\" /></ArrayOfColorChange>");
        xml.time = 3;
        Assert.Equal(0x102030, xml.currentChanges.Single().colorValue);
        var bin = Sample.Own<ColorTraceNode>("bin", w => {
            // Record layout: float time, char prefix, int id, int colour. The first record becomes
            // a change that ends at 2, where the second record begins, and the last record adds no
            // change of its own.
            w.Write(2);
            w.Write(0f); w.Write('c'); w.Write(1); w.Write(0x00ff00);
            w.Write(2f); w.Write('c'); w.Write(1); w.Write(0x0000ff);
        });
        Assert.Equal(0x00ff00, bin.colorChanges.Single().colorValue);
        Assert.Equal(2, bin.colorChanges.Single().endTime);
    }

    [Fact]
    public void IconRowsAreSortedAndTrimmed() {
        var main = Sample.Load();
        var icons = Sample.Select<IconsTraceNode>(main, "uc-icons", "icons");
        main.time = 5;
        // At 5 the c row holds icons 1 and 2 in ascending order; by 11 only icon 1 remains.
        Assert.Equal(new[] { 1, 2 }, icons.currentChanges.Single(c => c.id1Preffix == "c").iconIds);
        main.time = 11;
        Assert.Equal(new[] { 1 }, icons.currentChanges.Single(c => c.id1Preffix == "c").iconIds);
        Assert.Equal(10, icons.changes[0].endTime);
    }

    [Fact]
    public void BinaryIconsAddRemoveAndClear() {
        var icons = Sample.Own<IconsTraceNode>("bin", w => {
            // Record layout: float time, char prefix, int id, char operation, then an int icon for
            // every operation except x, which clears the row.
            w.Write(5);
            foreach (var (t, p, id, op, icon) in new[] { (0f, 'c', 1, '+', 1), (0f, 'c', 1, '+', 2), (3f, 'c', 1, '-', 1), (6f, 'c', 1, 'x', 0), (7f, 'p', 1, '+', 1) }) {
                w.Write(t); w.Write(p); w.Write(id); w.Write(op);
                if (op != 'x') w.Write(icon);
            }
        });
        // Two icons are added at 0 and icon 1 is removed at 3. The row is cleared at 6, so nothing
        // is current at 6.5, and p1, added at 7, is the only row at 19.
        icons.time = 1;
        Assert.Equal(new[] { 1, 2 }, icons.currentChanges.Single().iconIds);
        icons.time = 4;
        Assert.Equal(new[] { 2 }, icons.currentChanges.Single().iconIds);
        icons.time = 6.5f;
        Assert.Empty(icons.currentChanges);
        icons.time = 19;
        Assert.Equal("p1", icons.currentChanges.Single().fullId);
    }

    [Fact]
    public void BarValuesAreCurrentPerObject() {
        var main = Sample.Load();
        var bars = Sample.Select<BarsTraceNode>(main, "uc-icons", "bars");
        main.time = 3;
        // At 3, c2 holds 3 and 5 and c3 holds 1 and 1; at 12 only c3 is left, and by 16 there are
        // none.
        Assert.Equal(new[] { "c2 3,5", "c3 1,1" }, Ids(bars.currentChanges, c => c.idPreffix + c.id + " " + string.Join(",", c.values)));
        main.time = 12;
        Assert.Equal("c3", bars.currentChanges.Single().fullId);
        main.time = 16;
        Assert.Empty(bars.currentChanges);
    }

    [Fact]
    public void BarSpansFromXmlAreSortedAndTrimmed() {
        // The spans come in out of order. Once sorted, the span from 0 is cut short where the span
        // from 5 begins, so the value at 6 is 2.
        var bars = Sample.Own<BarsTraceNode>("xml", null, "<ArrayOfBarsChange>" +
            "<BarsChange startTime=\"5\" endTime=\"9\" idPreffix=\"c\" id=\"1\"><values><float>2</float></values></BarsChange>" +
            "<BarsChange startTime=\"0\" endTime=\"8\" idPreffix=\"c\" id=\"1\"><values><float>1</float></values></BarsChange></ArrayOfBarsChange>");
        bars.time = 6;
        Assert.Equal(2, bars.currentChanges.Single().values[0]);
    }

    [Fact]
    public void ChartValuesCarryForwardUntilAnAllZeroState() {
        var main = Sample.Load();
        var chart = Sample.Select<ChartTraceNode>(main, "uc-chart", "chart");
        main.time = 1;
        // At 11 only the third and sixth values have changed; the rest carry forward from the
        // earlier state.
        Assert.Equal(new float[] { 2, 3, 4, 1, 6, 2 }, chart.currentChange.values);
        main.time = 11;
        Assert.Equal(new float[] { 2, 3, 8, 1, 6, 4 }, chart.currentChange.values);
        // At 15 the all-zero state leaves no current change, and the values at 17 don't carry the
        // earlier ones.
        main.time = 15;
        Assert.Null(chart.currentChange);
        main.time = 17;
        Assert.Equal(new float[] { 5, 0, 0, 5, 0, 0 }, chart.currentChange.values);
    }

    [Fact]
    public void ChartStatesEndWhereTheNextStartsAndTheLastStaysOpen() {
        var chart = Sample.Own<ChartTraceNode>("xml", null, "<ArrayOfChartChange>" +
            "<ChartChange startTime=\"0\" endTime=\"10\"><values><float>1</float></values></ChartChange>" +
            "<ChartChange startTime=\"4\" endTime=\"10\"><values><float>2</float></values></ChartChange></ArrayOfChartChange>");
        chart.time = 5;
        // The first state is cut to end at 4, where the second starts, so at 5 the value is 2.
        Assert.Equal(2, chart.currentChange.values[0]);
        Assert.Equal(4, chart.changes[0].endTime);
        var file = Path.Combine(Path.GetTempPath(), "chart-" + Guid.NewGuid() + ".bin");
        using (var w = new BinaryWriter(File.Create(file))) {
            w.Write(2);
            // Record layout: float time, two bytes, then one float per bar; numBars of 1 means one
            // value per record.
            foreach (var (t, value) in new[] { (0f, 3f), (5f, 4f) }) { w.Write(t); w.Write((byte)0); w.Write((byte)0); w.Write(value); }
        }
        var bin = new ChartTraceNode { src = Path.GetRelativePath(Main.dataPath, file), numBars = 1, hexColors = "#ff0000" };
        bin.Load();
        Sample.Wait(bin);
        // The last state, which starts at 5, is still current at 7.
        bin.time = 7;
        Assert.Equal(4, bin.currentChange.values[0]);
    }

    [Fact]
    public void AnimIconsProgressBetweenTwoObjects() {
        var main = Sample.Load();
        var anim = Sample.Select<AnimIconsTraceNode>(main, "uc-anim", "anim-icons");
        var anim2 = (AnimIcons2TraceNode)Sample.Find(main, "anim-icons-2");
        main.time = 5;
        // At 5 the sample icon is halfway between its two objects. In anim-icons-2, animation 1 is
        // 62.5% along and animation 2 isn't moving.
        Assert.Equal(0.5f, anim.currentTraces.Single().progress);
        Assert.Equal(0.625f, anim2.currentTraces.Single(t => t.animId == 1).progress);
        Assert.False(anim2.currentTraces.Single(t => t.animId == 2).isAnim);
        main.time = 12;
        Assert.Equal("p1c3", anim.currentTraces.Single().fullId);
    }

    [Fact]
    public void AnimIconsFromXmlEndAfterTheirDurationOrAtTheNextOfTheSamePair() {
        var anim = Sample.Own<AnimIconsTraceNode>("xml", null, "<ArrayOfAnimIcon>" +
            "<AnimIcon startTime=\"3\" duration=\"4\" id1Preffix=\"c\" id1=\"1\" id2Preffix=\"c\" id2=\"2\" iconId=\"1\" />" +
            "<AnimIcon startTime=\"0\" duration=\"5\" id1Preffix=\"c\" id1=\"1\" id2Preffix=\"c\" id2=\"2\" iconId=\"1\" /></ArrayOfAnimIcon>");
        // Sorted by start, the trace from 0 ends at 3, where the next one for the same c1–c2 pair
        // starts. The trace from 3 ends after its 4 s duration, at 7.
        Assert.Equal(new float[] { 3, 7 }, anim.traces.Select(t => t.endTime));
    }

    [Fact]
    public void BinaryAnimIcons2MoveToANewTargetAndEndOnIconZero() {
        var anim = Sample.Own<AnimIcons2TraceNode>("bin", w => {
            // Record layout: float time, int 7, int icon, char prefix, int id, then two floats.
            w.Write(3);
            foreach (var (t, icon, p, id) in new[] { (0f, 1, 'c', 1), (4f, 1, 'c', 2), (6f, 0, 'c', 2) }) {
                w.Write(t); w.Write(7); w.Write(icon); w.Write(p); w.Write(id); w.Write(0f); w.Write(0f);
            }
        });
        // At 2 the icon is moving towards c2, which the record at 4 names, so progress is 2 / 4 =
        // 0.5.
        anim.time = 2;
        var first = anim.currentTraces.Single();
        Assert.True(first.isAnim && first.id2 == 2);
        Assert.Equal(0.5f, first.progress);
        // At 5 the icon has arrived and rests there. Icon 0 at 6 ends it, so nothing is current at
        // 7.
        anim.time = 5;
        Assert.False(anim.currentTraces.Single().isAnim);
        anim.time = 7;
        Assert.Empty(anim.currentTraces);
    }

    [Fact]
    public void LightsFollowThePhaseOfTheirPeriod() {
        var main = Sample.Load();
        main.isSelected = true;
        var lights = (LightsNode)Sample.Find(main, "lights");
        var phases = new List<string>();
        lights.phaseChange.AddListener(phases.Add);
        // Sets five times in turn on the selected root. The listener hears each new phase, ending
        // back at red at 13.
        foreach (var t in new[] { 3f, 4.5f, 6f, 9f, 13f }) main.time = t;
        Assert.Equal(new[] { "red", "yellow", "green", "flashing-green", "red" }, phases);
    }
}
