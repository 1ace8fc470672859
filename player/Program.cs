// The start: does the engine player's part. It builds the main scene with the project's own
// classes, runs frames and passes on the actions a user types, one a line on standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Every command word maps to one case in Run, and all shared state lives in Engine, Input, GL and
/// GUIUtility. A command changes input or UI state, and the next "frames" command makes the
/// behaviours see it.
/// </summary>
public static class Program {
    /// <summary>
    /// Returns 0 however many commands failed. The session ends at end of input, at a "quit" line,
    /// or when Engine.quit has been set during a frame.
    /// </summary>
    public static int Main() {
        BuildScene();
        string line;
        // Engine.quit is checked before each read, so a quit raised inside a frame ends the
        // session without consuming another line.
        while (!Engine.quit && (line = Console.ReadLine()) != null) {
            // Splitting with RemoveEmptyEntries collapses runs of spaces, so "Main  Camera" comes
            // back from Run's join as "Main Camera".
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // "quit" ends the loop at once, with no further frames.
            if (words[0] == "quit") break;
            try {
                Run(words);
            } catch (Exception e) {
                // Any failure (a missing argument, a bad number, an unknown key or object) becomes
                // one error line, and the next command still runs.
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }

    static void Run(string[] w) {
        // A path may hold spaces ("Main Camera"): it runs to the end of the line, or to the value.
        var path = string.Join(" ", w.Skip(1).Take(w[0] == "drag" ? w.Length - 2 : w.Length));
        switch (w[0]) {
            case "frames":
                // Stops early when a frame has set Engine.quit. "frames 0" runs nothing.
                for (int i = int.Parse(w[1]); i > 0 && !Engine.quit; i--) {
                    // Each trace's load thread ends before the next frame, so runs repeat.
                    var end = DateTime.Now.AddSeconds(10);
                    while (Loading(Model.MainNode.instance) && DateTime.Now < end) System.Threading.Thread.Sleep(1);
                    // The frame runs even if the ten-second wall-clock wait ran out with a load
                    // thread still alive.
                    Engine.Frame();
                }
                break;
            case "click": case "enter": case "exit": case "down": case "up":
                // The command word itself is the event name, so click, enter, exit, down and up
                // pass through one to one.
                EventSystem.current.Send(Find(path), w[0]);
                break;
            case "drag":
                var go = Find(path);
                EventSystem.current.Send(go, "down");
                // The value is set directly between the pointer down and up, so the slider sees
                // press, change and release in that order.
                go.GetComponent<Slider>().value = Number(w[w.Length - 1]);
                EventSystem.current.Send(go, "up");
                break;
            case "key":
                // Enum.Parse is case-sensitive and throws for a name KeyCode lacks. Any third word
                // other than "down" releases the key.
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1]);
                if (w[2] == "down") Input.keys.Add(key); else Input.keys.Remove(key);
                break;
            case "button":
                // The index must be 0 to 2, since Input.buttons has three entries.
                Input.buttons[int.Parse(w[1])] = w[2] == "down";
                break;
            case "mouse":
                Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0);
                break;
            case "scroll":
                // Engine.Frame zeroes scrollWheel after each frame, so one scroll lasts one frame.
                Input.scrollWheel = Number(w[1]);
                break;
            case "dump":
                // With a path, the object is dumped even when inactive. Without one, only active
                // roots are dumped, and the hidden ~LeanTween runner never appears because
                // Engine.roots keeps only objects with no hideFlags.
                if (w.Length > 1) Dump(Find(path), path);
                else foreach (var root in Engine.roots) if (root.activeSelf) Dump(root, root.name);
                // Frame clears GL.primitives first, so this lists only what the last frame drew.
                // Any mode other than LINES prints as QUADS.
                foreach (var p in GL.primitives)
                    Console.WriteLine("GL " + (p.mode == GL.LINES ? "LINES" : "QUADS") + " color=" + Format(p.color) + " vertices=" + p.vertices.Count);
                Console.WriteLine("clipboard: " + GUIUtility.systemCopyBuffer);
                break;
            default:
                throw new Exception("unknown command " + w[0]);
        }
    }

    // The load thread is the trace's own: it clears isLoading before it sets isLoaded.
    static readonly System.Reflection.FieldInfo loadThread = typeof(Model.TraceNode).GetField("loadThread",
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    static bool Loading(Model.Node node) {
        // The field is nonpublic, hence the reflection read. A null or finished thread counts as
        // not loading.
        if (node is Model.TraceNode trace && (loadThread.GetValue(trace) as System.Threading.Thread)?.IsAlive == true) return true;
        // Recurses through both child lists, skipping null ones. One live thread anywhere makes
        // the whole tree count as loading.
        return new[] { node.childs, node.exclusiveChilds }.Any(list => list != null && list.Any(Loading));
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any locale.
    /// </summary>
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // A path of names joined by '/'; name[i] picks the i-th of same-named siblings.
    static GameObject Find(string path) {
        // The search starts at every root, active or not, so Find reaches inactive objects too.
        var candidates = Engine.roots.Select(r => r.transform).ToList();
        Transform found = null;
        foreach (var part in path.Split('/')) {
            var name = part;
            // "Back[1]" gives the name Back and index 1, the second sibling with that name.
            // Without a bracket the index is 0, the first.
            int index = 0, bracket = part.IndexOf('[');
            if (bracket >= 0) {
                name = part.Substring(0, bracket);
                index = int.Parse(part.Substring(bracket + 1).TrimEnd(']'));
            }
            // Names match exactly. Each step looks only among the children of the previous match.
            found = candidates.Where(t => t.name == name).Skip(index).FirstOrDefault();
            if (found == null) throw new Exception("no object at " + path);
            // Enumerating a Transform yields its direct children.
            candidates = found.Cast<Transform>().ToList();
        }
        return found.gameObject;
    }

    static void Dump(GameObject go, string path) {
        var t = go.transform;
        // rot comes from eulerAngles, so it reads in the 0 to 360 range. The camera prints
        // rot=(45, 0, 0).
        var line = path + (go.activeInHierarchy ? "" : " inactive") + " pos=" + Format(t.localPosition) + " rot=" + Format(t.localRotation.eulerAngles);
        var rect = (RectTransform)t;
        bool onCanvas = false;
        // Walks from the object up through every parent, so anchor and size values print only for
        // objects under a Canvas.
        for (var p = t; p != null; p = p.parent) onCanvas |= p.GetComponent<Canvas>() != null;
        if (onCanvas)
            line += " anchors=" + Format(rect.anchorMin) + "-" + Format(rect.anchorMax) + " anchoredPosition=" + Format(rect.anchoredPosition) + " sizeDelta=" + Format(rect.sizeDelta);
        var text = go.GetComponent<Text>();
        // Newlines are escaped so each object stays on one output line.
        if (text != null) line += " text=\"" + text.text.Replace("\n", "\\n") + "\"";
        var graphic = go.GetComponent<Graphic>();
        if (graphic != null) line += " color=" + Format(graphic.color);
        var image = go.GetComponent<Image>();
        if (image != null) line += " fillAmount=" + Format(image.fillAmount);
        var raw = go.GetComponent<RawImage>();
        if (raw != null && raw.texture != null) line += " texture=" + raw.texture.width + "x" + raw.texture.height;
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) line += " isOn=" + toggle.isOn;
        var slider = go.GetComponent<Slider>();
        if (slider != null) line += " value=" + Format(slider.value);
        // Inactive renderers are included, but only this object's own, since each child prints on
        // its own line. One material entry is added per material slot.
        foreach (var renderer in go.GetComponentsInChildren<Renderer>(true).Where(r => r.gameObject == go))
            foreach (var m in renderer.sharedMaterials)
                line += " material=\"" + m.name + "\" color=" + Format(m.color) + " emission=" + Format(m.GetColor("_EmissionColor"));
        Console.WriteLine(line);
        var names = new System.Collections.Generic.Dictionary<string, int>();
        foreach (Transform child in t) {
            // The first child with a name gets i = 0 and no suffix, and the second gets [1]. This
            // matches how Find picks siblings.
            names.TryGetValue(child.name, out var i);
            names[child.name] = i + 1;
            // Inactive children are counted before this skip, so the printed indices still line up
            // with Find, which counts them too.
            if (child.gameObject.activeSelf) Dump(child.gameObject, path + "/" + child.name + (i > 0 ? "[" + i + "]" : ""));
        }
    }

    /// <summary>
    /// Anything smaller than 0.0005 in size prints as "0" rather than "-0". For example, -0.0004
    /// prints "0", 1.23456 prints "1.235", and 2 prints "2".
    /// </summary>
    static string F(float f) { return (Math.Abs(f) < 0.0005f ? 0 : f).ToString("0.###", CultureInfo.InvariantCulture); }
    static string Format(float f) { return F(f); }
    static string Format(Vector2 v) { return "(" + F(v.x) + ", " + F(v.y) + ")"; }
    static string Format(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }
    static string Format(Color c) { return "(" + F(c.r) + ", " + F(c.g) + ", " + F(c.b) + ", " + F(c.a) + ")"; }

    static GameObject Make(string name, Transform parent, params Type[] components) {
        var go = new GameObject(name);
        // SetParent with false keeps the local position as given. A parentless object starts
        // inactive, while a child follows its parent.
        if (parent != null) go.transform.SetParent(parent, false);
        else go.SetActive(false);
        // The types arrive as Type values, so the parameterless generic AddComponent<T>() is found
        // and closed over each one by reflection.
        foreach (var type in components)
            typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
        return go;
    }

    // The main scene, as the engine's scene file would hold it.
    static void BuildScene() {
        // From height 25 and 25 units back, a 45-degree downward tilt aims the camera at the
        // origin.
        var camera = Make("Main Camera", null, typeof(Camera), typeof(CameraMoveController));
        camera.transform.localPosition = new Vector3(0, 25, -25);
        camera.transform.localRotation = Quaternion.Euler(45, 0, 0);
        var eventSystem = Make("EventSystem", null, typeof(EventSystem));

        // 1280 by 720 matches Screen.width and Screen.height.
        var canvas = Make("MainCanvas", null, typeof(Canvas), typeof(MainCanvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1280, 720);
        var c = canvas.transform;
        Make("ProgressAnim", c, typeof(Image), typeof(ProgressAnim));
        var ui = Make("UseCaseUI", c).transform;
        Make("TimeSlider", ui, typeof(Slider), typeof(SliderHelper));
        // The speed slider ranges up to 10 and starts at 1.
        var speed = Make("SpeedSlider", ui, typeof(Slider)).GetComponent<Slider>();
        speed.maxValue = 10;
        speed.value = 1;
        Make("Speed", ui, typeof(Text));
        Make("Timer", ui, typeof(Text));
        Make("ResetView", ui, typeof(Button)).SetActive(false);
        var pausePlay = Make("PausePlay", ui, typeof(PausePlay)).transform;
        Make("Play", pausePlay);
        Make("Pause", pausePlay);
        Make("Background", pausePlay, typeof(Image));
        Make("IconsConatiner", c);
        Make("ChartsContainer", c);
        var popupContainer = Make("PopupContainer", c, typeof(PopupContainer)).transform;
        // Switched off before the canvas is activated, so AwakeAll skips the container and its
        // popup until something activates them.
        popupContainer.gameObject.SetActive(false);
        var popup = Make("Popup", popupContainer, typeof(Image)).transform;
        Make("Close", popup, typeof(Button), typeof(Image));
        Make("Content", popup, typeof(RawImage));

        var drawer = Make("Drawer", c, typeof(Drawer));
        ((RectTransform)drawer.transform).anchoredPosition = new Vector2(0, 38);
        var hamburger = Make("Hamburger", drawer.transform, typeof(Button), typeof(PointerRelay)).GetComponent<PointerRelay>();
        // Both delegates come from the same Drawer, so the hamburger's pointer enter and exit
        // reach its handlers.
        hamburger.enter = drawer.GetComponent<Drawer>().OnHamburgerEnter;
        hamburger.exit = drawer.GetComponent<Drawer>().OnHamburgerExit;
        Make("Shadow", drawer.transform, typeof(RawImage));
        var container = Make("Container", drawer.transform).transform;
        var menu = (RectTransform)Make("MenuContainer", container, typeof(Menu), typeof(ToggleGroup)).transform;
        menu.offsetMin = menu.offsetMax = Vector2.zero;
        // The three submenu rows are built alike, each with its own Back button.
        foreach (var name in new[] { "SubmenuContainer", "SubSubmenuContainer", "SubSubSubmenuContainer" }) {
            var row = Make(name, container, typeof(Submenu), typeof(HorizontalLayoutGroup), typeof(ToggleGroup));
            ((RectTransform)row.transform).offsetMin = new Vector2(0, -98);
            ((RectTransform)row.transform).offsetMax = new Vector2(0, -128);
            Make("Back", row.transform, typeof(Image), typeof(Button));
        }

        var debug = Make("DebugCam", c, typeof(Image), typeof(DebugCam));
        Make("Log", debug.transform, typeof(Text));
        // Each button gets a child named "Text", reachable as, for example,
        // "MainCanvas/DebugCam/CopyBtn/Text".
        foreach (var name in new[] { "SaveBtn", "ShowIdsBtn", "CopyBtn" })
            Make("Text", Make(name, debug.transform, typeof(Button)).transform, typeof(Text));
        var exit = Make("Exit", c, typeof(Button), typeof(SceneSwitch));
        // Listeners are added before the roots are activated, so they are in place before any
        // Awake runs.
        exit.GetComponent<Button>().onClick.AddListener(exit.GetComponent<SceneSwitch>().onClickExit);

        debug.transform.FindChild("CopyBtn").GetComponent<Button>().onClick.AddListener(debug.GetComponent<DebugCam>().OnCopy);
        // MainNodeView is its own root and is activated last, after the canvas tree.
        var mainNodeView = Make("MainNodeView", null, typeof(MainNodeView));

        // Each root is built inactive, then activated: Awake runs on its whole tree in creation order.
        foreach (var go in new[] { camera, eventSystem, canvas, mainNodeView }) go.SetActive(true);
    }
}

// The scene's pointer wiring for the drawer's hamburger, as an event trigger would hold it.
public class PointerRelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    /// <summary>
    /// Set by BuildScene. The relay only forwards the event system's enter and exit calls.
    /// </summary>
    public Action enter, exit;
    public void OnPointerEnter(PointerEventData eventData) { enter(); }
    public void OnPointerExit(PointerEventData eventData) { exit(); }
}
