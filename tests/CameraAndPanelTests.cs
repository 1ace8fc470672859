/*
 * Drives the player process through Player.Run with scripted clicks, key presses, mouse moves and
 * frame steps, then checks the dump lines it printed for the picture popup, the free camera,
 * camera targets, car following and the debug camera panel. Each Run starts a fresh process, so no
 * state carries between tests. The nth match of a path is the nth time it was dumped, so the
 * checks depend on the order of the dumps.
 */
using Xunit;

// From the start: the picture popup, the camera, following a car and
// the debug panel.
public class CameraAndPanelTests {
    /// <summary>
    /// A bare clone path names the first toggle, and a suffix such as [5] picks a later sibling of
    /// the same name.
    /// </summary>
    const string Menu = "MainCanvas/Drawer/Container/MenuContainer/MenuToggle(Clone)";
    const string Sub = "MainCanvas/Drawer/Container/SubmenuContainer/SubmenuToggle(Clone)";
    const string Popup = "MainCanvas/PopupContainer/Popup";

    /// <summary>
    /// Takes the nth dump line of path and pulls one field from it; an absent field gives an empty
    /// string, and a missing nth line throws.
    /// </summary>
    static string F(string output, string path, string field, int nth = 0) { return Player.Field(Player.Line(output, path, nth), field); }

    [Fact]
    public void ThePicturePopupFadesInAlignedAndCloses() {
        // Opens menu toggle [5] and its first submenu row. It dumps the popup two frames in, while
        // it is still fading, and ten frames later, when it is fully shown. After Close it dumps
        // once mid-fade and once after the container has been switched off.
        var output = Player.Run("frames 2", "click " + Menu + "[5]", "frames 2", "click " + Sub, "frames 2", "dump " + Popup,
            "frames 10", "dump " + Popup, "click " + Popup + "/Close", "frames 2", "dump " + Popup, "frames 10", "dump MainCanvas/PopupContainer", "dump " + Sub);
        Assert.Equal("(1, 1)-(1, 1)", F(output, Popup, "anchors"));
        Assert.Equal("(8, 6)", F(output, Popup, "sizeDelta"));
        Assert.Equal("8x6", F(output, Popup + "/Content", "texture"));
        // The alpha is the fourth number of the "(r, g, b, a)" field, and a value strictly between
        // 0.01 and 0.99 means the fade is under way.
        Assert.InRange(float.Parse(F(output, Popup, "color").Split(", ")[3].TrimEnd(')')), 0.01f, 0.99f);
        Assert.Equal("(1, 1, 1, 1)", F(output, Popup, "color", 1));
        Assert.InRange(float.Parse(F(output, Popup, "color", 2).Split(", ")[3].TrimEnd(')')), 0.01f, 0.99f);
        // A deactivated object's dump line carries "inactive" right after its path.
        Assert.StartsWith("MainCanvas/PopupContainer inactive ", Player.Line(output, "MainCanvas/PopupContainer"));
        Assert.Equal("False", F(output, Sub, "isOn"));
    }

    [Fact]
    public void KeysMouseAndScrollMoveTheFreeCamera() {
        // Each key group is released before the next one starts, so the moves don't overlap.
        // Thirty frames make one second, so W moves 10 units along the 45° view: y goes from 25 to
        // 25 − 7.071 = 17.929 and z from −25 to −17.929.
        var output = Player.Run("frames 2", "key W down", "frames 30", "key W up", "dump Main Camera",
            "key LeftShift down", "key D down", "frames 30", "key D up", "key LeftShift up", "dump Main Camera",
            "key V down", "key S down", "frames 30", "key S up", "key V up", "key R down", "frames 30", "key R up", "dump Main Camera",
            "mouse 100 100", "frames 1", "button 1 down", "mouse 200 150", "frames 1", "button 1 up", "scroll 0.1", "frames 2", "dump Main Camera");
        // 10 units a second.
        Assert.Equal("(0, 17.929, -17.929)", F(output, "Main Camera", "pos"));
        // With LeftShift held, D moves x from 0 to 37.917 in the same 30 frames while y and z stay
        // put.
        Assert.Equal("(37.917, 17.929, -17.929)", F(output, "Main Camera", "pos", 1));
        // The V+S group and then R leave x and z alone and lift y from 17.929 to 25.
        Assert.Equal("(37.917, 25, -17.929)", F(output, "Main Camera", "pos", 2));
        // Only the button-1 drag of 100 by 50 pixels and the scroll come between this dump and the
        // last one, so this rotation and the move away from (37.917, 25, -17.929) come from them.
        Assert.Equal("(27.5, 35, 0)", F(output, "Main Camera", "rot", 3));
        Assert.Equal("(41.732, 21.537, -12.479)", F(output, "Main Camera", "pos", 3));
    }

    [Fact]
    public void CameraTargetsEaseToTheirPoseAndBackToTheOneBefore() {
        // Each camera move gets 300 frames, about ten seconds, to settle before the dump.
        var output = Player.Run("frames 2", "click " + Menu + "[5]", "frames 300", "dump Main Camera",
            "click " + Sub + "[1]", "frames 300", "dump Main Camera", "click " + Sub + "[1]", "frames 300", "dump Main Camera");
        Assert.Equal("(0, 20.352, -20.352)", F(output, "Main Camera", "pos"));
        // With the row on, the camera pitches to nearly 80° and looks almost straight down.
        Assert.Equal("(79.839, 0, 0)", F(output, "Main Camera", "rot", 1));
        // With the row off again, the camera comes back close to the first pose (0, 20.352,
        // -20.352), but not exactly to it.
        Assert.Equal("(0, 20.044, -19.935)", F(output, "Main Camera", "pos", 2));
    }

    [Fact]
    public void ACarIsTintedOnHoverAndFollowedOnClick() {
        // The test hovers over car c-2 and leaves it, then clicks it and gives the camera 200
        // frames to reach its follow pose before pressing ResetView.
        var output = Player.Run("frames 10", "enter MainNodeView/x-cars/c-2", "dump MainNodeView/x-cars/c-2", "exit MainNodeView/x-cars/c-2",
            "dump MainNodeView/x-cars/c-2", "click MainNodeView/x-cars/c-2", "frames 200", "dump MainNodeView/x-cars/c-2", "dump MainCanvas/UseCaseUI/ResetView",
            "click MainCanvas/UseCaseUI/ResetView", "frames 1", "dump Main Camera", "dump MainCanvas/UseCaseUI/ResetView");
        Assert.Equal("(1, 0, 0, 1)", F(output, "MainNodeView/x-cars/c-2", "color"));
        Assert.Equal("(1, 1, 1, 1)", F(output, "MainNodeView/x-cars/c-2", "color", 1));
        // While following, the camera is dumped under the car's path.
        var pose = F(output, "MainNodeView/x-cars/c-2/Main Camera", "pos") + F(output, "MainNodeView/x-cars/c-2/Main Camera", "rot");
        // Zip stops at the shorter sequence, so only the three position numbers and the first
        // angle are held to (0, 3, -7) and 10; the other two angles are not checked.
        var near = new[] { 0, 3, -7, 10 }.Zip(pose.Split(new[] { '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(float.Parse));
        Assert.All(near, p => Assert.InRange(p.Second - p.First, -0.5f, 0.5f));
        Assert.StartsWith("MainCanvas/UseCaseUI/ResetView pos", Player.Line(output, "MainCanvas/UseCaseUI/ResetView"));
        // Line matches only lines that begin with the path, so this is the dump taken after the
        // reset, when the camera sits at the root again.
        Assert.StartsWith("Main Camera pos", Player.Line(output, "Main Camera"));
        Assert.StartsWith("MainCanvas/UseCaseUI/ResetView inactive", Player.Line(output, "MainCanvas/UseCaseUI/ResetView", 1));
    }

    [Fact]
    public void ANodeWithCamFollowIdFollowsItsAgentWhileSelected() {
        // Submenu row [2] of toggle [5] puts the camera under car c-1. Clicking the row again
        // returns the camera to the root within one frame.
        var output = Player.Run("frames 2", "click " + Menu + "[5]", "frames 2", "click " + Sub + "[2]", "frames 2", "dump MainNodeView/x-cars/c-1",
            "click " + Sub + "[2]", "frames 1", "dump Main Camera");
        Assert.Contains("\nMainNodeView/x-cars/c-1/Main Camera ", output);
        Assert.StartsWith("Main Camera pos", Player.Line(output, "Main Camera"));
    }

    [Fact]
    public void RecordingWritesTheVisibilityLog() {
        // The log is written next to the test assemblies. Deleting it first means the reads below
        // can only see what this run wrote.
        var log = Path.Combine(AppContext.BaseDirectory, "visibility.log");
        File.Delete(log);
        // Recording starts after 40 frames, and the test then waits 600 frames, about 20 seconds,
        // without another click.
        var output = Player.Run("frames 40", "click MainCanvas/DebugCam/SaveBtn", "frames 1", "dump MainCanvas/DebugCam", "dump MainCanvas/UseCaseUI/Timer",
            "frames 600", "dump MainCanvas/DebugCam/SaveBtn");
        Assert.Equal("\"Abort Recording\"", F(output, "MainCanvas/DebugCam/SaveBtn/Text", "text"));
        Assert.Equal("(0.867, 0, 0.133, 0.816)", F(output, "MainCanvas/DebugCam", "color"));
        // The dump shows text quoted, with newlines escaped; the log file holds the same lines
        // with real newlines.
        Assert.Equal("\"Camera\\n\\nx: 0\\ny: 25\\nz: -25\\nrotX: 45\\nrotY: 0\\nrotZ: 0\"", F(output, "MainCanvas/DebugCam/Log", "text"));
        // The timer reads 33 ms one frame after the click, even though 40 frames had already run,
        // so starting a recording sets the clock back to zero.
        Assert.Equal("\"00:00:033\"", F(output, "MainCanvas/UseCaseUI/Timer", "text"));
        Assert.Equal("\"Save Visibility Log\"", F(output, "MainCanvas/DebugCam/SaveBtn/Text", "text", 1));
        Assert.StartsWith("Camera\n\nx: 0\ny: 25\nz: -25\n", File.ReadAllText(log));
        Assert.Contains("\nc1: 0.03--...", File.ReadAllText(log));
    }

    [Fact]
    public void ShowIdsLabelsEveryViewAndASecondClickTakesThemOff() {
        var output = Player.Run("frames 10", "click MainCanvas/DebugCam/ShowIdsBtn", "frames 1", "dump MainNodeView/x-cars", "dump MainCanvas/DebugCam/ShowIdsBtn",
            "click MainCanvas/DebugCam/ShowIdsBtn", "frames 1", "dump MainNodeView");
        Assert.Equal("\"c-2\"", F(output, "MainNodeView/x-cars/c-2/IdCanvas(Clone)/Text", "text"));
        Assert.Equal("\"x-cars\"", F(output, "MainNodeView/x-cars/IdCanvas(Clone)/Text", "text"));
        Assert.Equal("\"Hide Ids\"", F(output, "MainCanvas/DebugCam/ShowIdsBtn/Text", "text"));
        // Only the last whole-tree dump, taken after the second click, is searched.
        Assert.DoesNotContain("IdCanvas", output.Substring(output.LastIndexOf("\nMainNodeView ")));
    }

    [Fact]
    public void CopyPutsTheCameraPoseOnTheClipboard() {
        // The player prints a clipboard line for copied text. The pose is written as a
        // CamTargetNode element, with each number to two decimals.
        var output = Player.Run("frames 2", "click MainCanvas/DebugCam/CopyBtn", "dump MainCanvas/DebugCam/CopyBtn");
        Assert.Contains("clipboard: <Node xsi:type=\"CamTargetNode\" cameraX=\"0.00\" cameraY=\"25.00\" cameraZ=\"-25.00\" cameraRotationX=\"45.00\" cameraRotationY=\"0.00\" cameraRotationZ=\"0.00\" />", output);
    }
}
