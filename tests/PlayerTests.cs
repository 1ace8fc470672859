using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

// The start run as a user runs it: a process of its own, with commands on its standard input.
public static class Player {
    public static string Run(params string[] commands) {
        var info = new ProcessStartInfo("dotnet", "Player.dll") {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        using var process = Process.Start(info);
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        Assert.Equal("", error.Result);
        return output;
    }

    // The dump line of the object at path.
    public static string Line(string output, string path, int nth = 0) {
        return output.Split('\n').Where(l => l.StartsWith(path + " ")).ElementAt(nth);
    }

    public static string Field(string line, string name) {
        return Regex.Match(line, " " + name + "=(\"[^\"]*\"|\\([^)]*\\)|\\S+)").Groups[1].Value;
    }
}

public class PlayerTests {
    [Fact]
    public void TheStartPlaysTheSample() {
        var output = Player.Run("frames 60", "dump", "frames 30", "dump");
        var car = "MainNodeView/x-cars/c-1";
        Assert.NotEqual(Player.Field(Player.Line(output, car), "pos"), Player.Field(Player.Line(output, car, 1), "pos"));
        var timer = "MainCanvas/UseCaseUI/Timer";
        Assert.NotEqual(Player.Field(Player.Line(output, timer), "text"), Player.Field(Player.Line(output, timer, 1), "text"));
        Assert.Contains("MainNodeView/x-grid-container/grid-0/CityGrid(Clone)[3]/MadridGridSquare(Clone) ", output);
    }
}
