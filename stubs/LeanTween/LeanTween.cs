// Replacement for the LeanTween tweening library, written from how the project calls it: value,
// colour, text colour and moveY tweens that advance once a frame through a behaviour on a hidden
// object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only two of LeanTween's ease types exist here, while the library's LeanTweenType has many more,
/// such as easeInQuad and easeOutBack.
/// </summary>
public enum LeanTweenType { linear, easeOutCubic }

public class LTDescr {
    private static int lastId;
    public readonly int id = ++lastId;
    internal GameObject gameObject;
    internal float from, to, duration, passed;
    internal Action<float> update;
    internal Action onComplete;
    internal bool useEstimatedTime;
    internal LeanTweenType ease;

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setUseEstimatedTime(bool useEstimatedTime) { this.useEstimatedTime = useEstimatedTime; return this; }
}

public class LeanTween : MonoBehaviour {
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTween runner;

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) {
        if (!runner) {
            var go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            runner = go.AddComponent<LeanTween>();
        }
        var tween = new LTDescr { gameObject = gameObject, update = callOnUpdate, from = from, to = to, duration = time };
        tweens.Add(tween);
        return tween;
    }

    public static LTDescr color(RectTransform rectTransform, Color to, float time) {
        return ColorOf(rectTransform.GetComponent<Graphic>(), to, time);
    }

    public static LTDescr textColor(RectTransform rectTransform, Color to, float time) {
        return ColorOf(rectTransform.GetComponent<Text>(), to, time);
    }

    private static LTDescr ColorOf(Graphic graphic, Color to, float time) {
        var from = graphic.color;
        return value(graphic.gameObject, t => graphic.color = new Color(
            from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t), 0, 1, time);
    }

    public static LTDescr moveY(RectTransform rectTransform, float to, float time) {
        return value(rectTransform.gameObject, y => rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y),
            rectTransform.anchoredPosition.y, to, time);
    }

    public static bool isTweening(int id) { return tweens.Any(t => t.id == id); }

    public static void cancel(int id) { tweens.RemoveAll(t => t.id == id); }

    void Update() {
        foreach (var tween in tweens.ToList()) {
            if (!tweens.Contains(tween)) continue;
            if (!tween.gameObject) { tweens.Remove(tween); continue; }
            tween.passed += tween.useEstimatedTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float t = tween.duration > 0 ? Mathf.Min(tween.passed / tween.duration, 1) : 1;
            float eased = tween.ease == LeanTweenType.easeOutCubic ? 1 - (1 - t) * (1 - t) * (1 - t) : t;
            tween.update(tween.from + (tween.to - tween.from) * eased);
            if (t >= 1) {
                tweens.Remove(tween);
                if (tween.onComplete != null) tween.onComplete();
            }
        }
    }
}
