/*
 * Runs the built player as a separate process, feeds it a script of commands on standard input,
 * and parses the text dump it prints. Line picks the nth dump line of a path, and Field pulls one
 * named value out of that line; the other player-driven classes use both. PlayerTests and
 * ControlsTests use them to check start-up playback, the drawer, play/pause, the time and speed
 * sliders, use case selection, the loading indicator and exit. Every test gets a fresh process.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

// The start run as a user runs it: a process of its own, with commands on its standard input.
public static class Player {
    public static string Run(params string[] commands) {
        // Player.dll is run from the test output folder, which is also the working directory, so
        // files the player writes land next to the tests.
        var info = new ProcessStartInfo("dotnet", "Player.dll") {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        using var process = Process.Start(info);
        // Standard error is drained in the background while standard output is read, so neither
        // pipe can fill up and stall the player.
        var error = process.StandardError.ReadToEndAsync();
        // All the commands go in at once, one per line. Closing the input gives the player
        // end-of-file after the last command.
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // A non-zero exit or any text on standard error fails the calling test, whatever its own
        // assertions say.
        Assert.Equal(0, process.ExitCode);
        Assert.Equal("", error.Result);
        return output;
    }

    // The dump line of the object at path.
    public static string Line(string output, string path, int nth = 0) {
        // The trailing space stops a path from matching its children, so MainCanvas/Drawer doesn't
        // match MainCanvas/Drawer/Shadow. ElementAt throws when the path was dumped fewer than nth
        // + 1 times.
        return output.Split('\n').Where(l => l.StartsWith(path + " ")).ElementAt(nth);
    }

    public static string Field(string line, string name) {
        // A value is one of three forms: a quoted string, a bracketed tuple that may be followed
        // by -( ... ) as in anchors "(1, 1)-(1, 1)", or a run of non-space characters. A missing
        // field gives an empty string.
        return Regex.Match(line, " " + name + "=(\"[^\"]*\"|\\([^)]*\\)(-\\([^)]*\\))?|\\S+)").Groups[1].Value;
    }
}

public class PlayerTests {
    [Fact]
    public void TheStartPlaysTheSample() {
        // Takes two full dumps 30 frames apart. Car c-1 and the timer must both change between
        // them, which shows playback starts by itself.
        var output = Player.Run("frames 60", "dump", "frames 30", "dump");
        var car = "MainNodeView/x-cars/c-1";
        Assert.NotEqual(Player.Field(Player.Line(output, car), "pos"), Player.Field(Player.Line(output, car, 1), "pos"));
        var timer = "MainCanvas/UseCaseUI/Timer";
        Assert.NotEqual(Player.Field(Player.Line(output, timer), "text"), Player.Field(Player.Line(output, timer, 1), "text"));
        // The indexed clone path shows the grid squares exist after start-up.
        Assert.Contains("MainNodeView/x-grid-container/grid-0/CityGrid(Clone)[3]/MadridGridSquare(Clone) ", output);
    }
}

// From the start: the drawer, play/pause, sliders, loading and exit.
public class ControlsTests {
    const string Menu = "MainCanvas/Drawer/Container/MenuContainer/MenuToggle(Clone)";
    const string Rows = "MainCanvas/Drawer/Container/";
    const string UI = "MainCanvas/UseCaseUI/";

    /// <summary>
    /// Despite its name, this returns the whole anchoredPosition pair, not just y.
    /// </summary>
    static string Y(string output, string path, int nth = 0) { return Player.Field(Player.Line(output, path, nth), "anchoredPosition"); }

    [Fact]
    public void TheHamburgerLiftsExpandsAndCollapsesTheDrawer() {
        // Hovers over the hamburger, leaves, clicks and clicks again, dumping the drawer ten
        // frames after each step.
        var output = Player.Run("frames 1", "enter MainCanvas/Drawer/Hamburger", "frames 10", "dump MainCanvas/Drawer",
            "exit MainCanvas/Drawer/Hamburger", "frames 10", "dump MainCanvas/Drawer",
            "click MainCanvas/Drawer/Hamburger", "frames 10", "dump MainCanvas/Drawer",
            "click MainCanvas/Drawer/Hamburger", "frames 10", "dump MainCanvas/Drawer");
        // Hovering lifts the drawer from 38 to 44 and leaving drops it back. The first click opens
        // it to 168, and the second returns it to 38.
        Assert.Equal(new[] { "(0, 44)", "(0, 38)", "(0, 168)", "(0, 38)" }, Enumerable.Range(0, 4).Select(i => Y(output, "MainCanvas/Drawer", i)));
        // Each drawer dump includes its Shadow child, so indices 2 and 3 are the open and closed
        // states: opaque white when open, fully transparent when closed.
        Assert.Equal("(1, 1, 1, 1)", Player.Field(Player.Line(output, "MainCanvas/Drawer/Shadow", 2), "color"));
        Assert.Equal("(1, 1, 1, 0)", Player.Field(Player.Line(output, "MainCanvas/Drawer/Shadow", 3), "color"));
    }

    [Fact]
    public void MenuTogglesSelectUseCasesAndOpenSubmenuRows() {
        // Opens menu toggle [5], goes two submenu levels down, steps back one level with Back,
        // then clicks the menu toggle off again.
        var output = Player.Run("frames 1", "dump " + Menu + "[5]/Label",
            "click " + Menu + "[5]", "frames 10", "dump MainNodeView", "dump " + Rows + "SubmenuContainer",
            "click " + Rows + "SubmenuContainer/SubmenuToggle(Clone)[3]", "frames 10",
            "click " + Rows + "SubSubmenuContainer/SubmenuToggle(Clone)", "frames 10", "dump MainCanvas/Drawer/Container",
            "click " + Rows + "SubSubSubmenuContainer/Back", "frames 10", "dump MainCanvas/Drawer/Container",
            "click " + Menu + "[5]", "frames 10", "dump MainNodeView", "dump MainCanvas/Drawer/Container");
        Assert.Equal("\"More\"", Player.Field(Player.Line(output, Menu + "[5]/Label"), "text"));
        Assert.Equal("True", Player.Field(Player.Line(output, Menu + "[5]"), "isOn"));
        Assert.Contains("\nMainNodeView/x-uc-more ", output);
        Assert.Equal("\"Deeper\"", Player.Field(Player.Line(output, Rows + "SubmenuContainer/SubmenuToggle(Clone)[3]/Label"), "text"));
        Assert.Equal("(1, 1, 1, 1)", Player.Field(Player.Line(output, Rows + "SubmenuContainer/Back"), "color"));
        Assert.Equal("\"Leaf B\"", Player.Field(Player.Line(output, Rows + "SubSubSubmenuContainer/SubmenuToggle(Clone)[1]/Label"), "text"));
        // The third-level container sits at y -15 while shown and at -113 after Back.
        Assert.Equal("(0, -15)", Y(output, Rows + "SubSubSubmenuContainer"));
        Assert.Equal("(0, -113)", Y(output, Rows + "SubSubSubmenuContainer", 1));
        Assert.Contains("\n" + Rows + "SubSubmenuContainer/Back ", output);
        Assert.Equal("False", Player.Field(Player.Line(output, Menu + "[5]", 2), "isOn"));
        // Only the last MainNodeView dump is searched, because the first one still holds the view.
        Assert.DoesNotContain("\nMainNodeView/x-uc-more ", output.Substring(output.LastIndexOf("\nMainNodeView ")));
    }

    [Fact]
    public void PlayPausePausesAndResumesTheClock() {
        // Pauses after 30 frames and checks that the timer holds over 30 more, then resumes and
        // checks that it moves again.
        var output = Player.Run("frames 30", "click " + UI + "PausePlay", "dump " + UI + "Timer", "frames 30", "dump " + UI + "Timer", "dump " + UI + "PausePlay",
            "click " + UI + "PausePlay", "frames 30", "dump " + UI + "Timer", "dump " + UI + "PausePlay");
        Assert.Equal(Player.Field(Player.Line(output, UI + "Timer"), "text"), Player.Field(Player.Line(output, UI + "Timer", 1), "text"));
        // While paused, the toggle is off and shows its Play child; once resumed, it is on and
        // shows Pause.
        Assert.Contains("\n" + UI + "PausePlay/Play ", output);
        Assert.Equal("False", Player.Field(Player.Line(output, UI + "PausePlay"), "isOn"));
        Assert.Equal("True", Player.Field(Player.Line(output, UI + "PausePlay", 1), "isOn"));
        Assert.Contains("\n" + UI + "PausePlay/Pause ", output);
        Assert.NotEqual(Player.Field(Player.Line(output, UI + "Timer", 1), "text"), Player.Field(Player.Line(output, UI + "Timer", 2), "text"));
    }

    static float Seconds(string output, int nth) {
        // The timer text has three parts, and the last is milliseconds, so "00:10:033" gives 0·60
        // + 10 + 33/1000 = 10.033 seconds.
        var t = Player.Field(Player.Line(output, UI + "Timer", nth), "text").Trim('"').Split(':');
        return int.Parse(t[0]) * 60 + int.Parse(t[1]) + int.Parse(t[2]) / 1000f;
    }

    [Fact]
    public void TheSlidersSeekSetTheSpeedAndTheTimeWraps() {
        // Seeks halfway, sets the speed to 3, then lets 30 and then 150 frames pass.
        var output = Player.Run("frames 5", "drag " + UI + "TimeSlider 0.5", "frames 1", "dump " + UI + "Timer",
            "drag " + UI + "SpeedSlider 3", "frames 30", "dump MainCanvas/UseCaseUI", "frames 150", "dump " + UI + "Timer");
        // Halfway through the 20-second sample is 10 s, plus one frame of 0.033 s.
        Assert.Equal(10.033f, Seconds(output, 0), 2);
        // 30 frames of 1/30 s at speed 3 add 3 s.
        Assert.Equal(13.033f, Seconds(output, 1), 2);
        Assert.Equal("\"SPEED x 3.000\"", Player.Field(Player.Line(output, UI + "Speed"), "text"));
        // The slider shows the fraction of the duration: 13.033 / 20 ≈ 0.652.
        Assert.Equal(0.652f, float.Parse(Player.Field(Player.Line(output, UI + "TimeSlider"), "value")), 2);
        // 150 more frames at speed 3 add 15 s, which reaches 28.033 and wraps past 20 to 8.033.
        Assert.Equal(8.033f, Seconds(output, 2), 2);
    }

    [Fact]
    public void UseCasesSetTheSpeedJumpToTheirStartAndHideTheDefaults() {
        // The first toggle is clicked twice to see its speed set and dropped. Toggle [1] checks
        // the jump to a start time, and toggle [3] is clicked twice to see the defaults hidden and
        // shown again.
        var output = Player.Run("frames 5", "click " + Menu, "frames 2", "dump " + UI + "SpeedSlider", "click " + Menu, "frames 2", "dump " + UI + "SpeedSlider",
            "click " + Menu + "[1]", "frames 3", "dump " + UI + "Timer",
            "click " + Menu + "[3]", "frames 5", "dump MainNodeView", "click " + Menu + "[3]", "frames 5", "dump MainNodeView/x-cars", "frames 5", "dump MainNodeView/x-cars");
        Assert.Equal("2", Player.Field(Player.Line(output, UI + "SpeedSlider"), "value"));
        Assert.Equal("1", Player.Field(Player.Line(output, UI + "SpeedSlider", 1), "value"));
        // The use case moves the clock to 5 s, and the range leaves room for the three frames that
        // follow.
        Assert.InRange(Seconds(output, 0), 5, 5.2);
        // In the dump taken while uc-chart is selected, no cars view may come before the uc-chart
        // view.
        Assert.DoesNotContain("\nMainNodeView/x-cars", output.Substring(0, output.IndexOf("\nMainNodeView/x-uc-chart ")));
        // After deselecting, c-1 is back and moving between two dumps taken five frames apart.
        Assert.NotEqual(Player.Field(Player.Line(output, "MainNodeView/x-cars/c-1"), "pos"), Player.Field(Player.Line(output, "MainNodeView/x-cars/c-1", 1), "pos"));
    }

    [Fact]
    public void AUseCaseSelectedASecondTimeBringsItsTraceViewBack() {
        // Selects toggle [3], deselects it and selects it again; exactly one chart view must
        // exist, and it must hold its bar values.
        var output = Player.Run("frames 5", "click " + Menu + "[3]", "frames 5", "click " + Menu + "[3]", "frames 5", "click " + Menu + "[3]", "frames 5", "dump MainCanvas/ChartsContainer");
        Assert.Single(output.Split('\n'), l => l.StartsWith("MainCanvas/ChartsContainer/ChartView(Clone) "));
        Assert.Contains("\nMainCanvas/ChartsContainer/ChartView(Clone)/Bar-2-Value-1 ", output);
    }

    [Fact]
    public void LinesSelectedAgainAfterChartDrawInTheirFirstFrame() {
        var output = Player.Run("frames 5", "click " + Menu + "[0]", "frames 5", "click " + Menu + "[3]", "frames 5", "click " + Menu + "[0]", "frames 1", "dump MainNodeView/x-uc-lines");
        // The dump lists each GL primitive the view drew, so the red 48-vertex quads show the
        // lines were drawn in that first frame.
        Assert.Contains("\nGL QUADS color=(1, 0, 0, 1) vertices=48\n", output);
    }

    [Fact]
    public void TheLoadingIndicatorShowsWhileTracesLoad() {
        // The indicator is dumped three times: before the click, straight after it with no frame
        // run, and five frames later.
        var output = Player.Run("frames 5", "dump MainCanvas/ProgressAnim", "click " + Menu + "[3]", "dump MainCanvas/ProgressAnim", "frames 5", "dump MainCanvas/ProgressAnim");
        Assert.StartsWith("MainCanvas/ProgressAnim inactive ", Player.Line(output, "MainCanvas/ProgressAnim"));
        Assert.StartsWith("MainCanvas/ProgressAnim pos", Player.Line(output, "MainCanvas/ProgressAnim", 1));
        Assert.StartsWith("MainCanvas/ProgressAnim inactive ", Player.Line(output, "MainCanvas/ProgressAnim", 2));
        // fillAmount is still reported while inactive, and the last value is below the one seen
        // while traces were loading.
        Assert.True(float.Parse(Player.Field(Player.Line(output, "MainCanvas/ProgressAnim", 2), "fillAmount")) < float.Parse(Player.Field(Player.Line(output, "MainCanvas/ProgressAnim", 1), "fillAmount")));
    }

    [Fact]
    public void ExitEndsTheProgram() {
        // The dump after Exit prints nothing, and Run still requires exit code 0.
        var output = Player.Run("frames 1", "click MainCanvas/Exit", "dump MainCanvas/Exit");
        Assert.DoesNotContain("MainCanvas/Exit", output);
    }
}
