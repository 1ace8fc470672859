/*
 * A Toggle that mirrors the play state of Model.MainNode.instance. A click calls Pause or Play
 * instead of flipping isOn. The model's isPlayingChange then sets isOn, and OnValueChanged shows
 * the Pause icon while playing and the Play icon otherwise. The background tweens lighter while
 * hovered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PausePlay : Toggle, IPointerEnterHandler, IPointerExitHandler
{
    protected Color bgInitColor = new Color32(150, 150, 150, 255);
    protected Color bgHoverColor = new Color32(255, 255, 255, 255);

    private GameObject play;
    private GameObject pause;
    private Toggle toggle;
    private int bgColorId;
    private RectTransform bgRectTransform;

    private Color _bgColor;
    protected Color bgColor
    {
        get { return _bgColor; }
        set
        {
            if (_bgColor.Equals(value)) { return; }
            _bgColor = value;
            // Cancel the running color tween so the newest target wins.
            if (bgColorId != 0 && LeanTween.isTweening(bgColorId)) { LeanTween.cancel(bgColorId); }
            bgColorId = LeanTween.color(bgRectTransform, value, 0.25f).setUseEstimatedTime(true).id;
        }
    }

    protected bool _isHover;
    private bool isHover
    {
        get { return _isHover; }
        set
        {
            if (_isHover == value) { return; }
            _isHover = value;
            bgColor = (_isHover) ? bgHoverColor : bgInitColor;
        }
    }

    protected override void Start()
    {
        base.Start();
        toggle = GetComponent<Toggle>();
        play = transform.FindChild("Play").gameObject;
        pause = transform.FindChild("Pause").gameObject;
        bgRectTransform = (RectTransform)transform.FindChild("Background");

        Model.MainNode.instance.isPlayingChange.AddListener(OnIsPlayingChange);
        toggle.onValueChanged.AddListener(OnValueChanged);

        // Matches the model's state from the start; icons change only if this differs from the
        // current isOn.
        toggle.isOn = Model.MainNode.instance.isPlaying;
    }

    /// <summary>
    /// Base is not called, so the toggle doesn't flip itself and isOn follows the model.
    /// </summary>
    public override void OnPointerClick(PointerEventData e)
    {
        if (Model.MainNode.instance.isPlaying) { Model.MainNode.instance.Pause(); }
        else { Model.MainNode.instance.Play(); }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // Hover applies whether the toggle is on or off.
        isHover = true;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        isHover = false;
    }

    private void OnIsPlayingChange(bool isPlaying) { toggle.isOn = isPlaying; }

    private void OnValueChanged(bool isOn)
    {
        if (isOn)
        {
            // The activeSelf checks skip SetActive calls that would change nothing.
            if (!pause.activeSelf) { pause.SetActive(true); }
            if (play.activeSelf) { play.SetActive(false); }
        }
        else
        {
            if (pause.activeSelf) { pause.SetActive(false); }
            if (!play.activeSelf) { play.SetActive(true); }
        }
    }
}
