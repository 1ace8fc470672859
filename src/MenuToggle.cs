/*
 * A Toggle that stands for one model node and animates its look. A click does not flip isOn
 * itself. OnPointerClick sets or clears the node as its parent's selected child, and the node's
 * isSelectedChange then sets isOn. onValueChanged runs OnValueChanged, which tweens label and
 * background colors and, for nodes with exclusive children, expands the background. Colors are
 * protected fields, so a subclass can replace them before Awake paints them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuToggle : Toggle, IPointerEnterHandler, IPointerExitHandler
{
    public Sprite slide;

    private RectTransform labelRectTransform;
    private RectTransform bgRectTransform;

    /// <summary>
    /// Protected so subclasses can set their own palette before base.Awake reads it.
    /// </summary>
    protected Color labelInitColor = Color.black;
    protected Color labelCheckedColor = Color.white;
    protected Color labelDisabledColor = new Color32(160, 160, 160, 255);

    protected Color bgInitColor = new Color32(150, 150, 150, 255);
    protected Color bgHoverColor = new Color32(255, 255, 255, 255);
    protected Color bgCheckedColor = new Color32(0, 0, 0, 0);
    protected Color bgDisabledColor = new Color32(69, 69, 69, 255);

    private Color _labelColor;
    protected Color labelColor
    {
        get { return _labelColor; }
        set
        {
            if (_labelColor.Equals(value)) { return; }
            _labelColor = value;
            // Cancel the running color tween so the newest target wins; 0 means no tween yet.
            if (labelColorId != 0 && LeanTween.isTweening(labelColorId)) { LeanTween.cancel(labelColorId); }
            labelColorId = LeanTween.textColor(labelRectTransform, value, 0.25f).setUseEstimatedTime(true).id;
        }
    }

    private Color _bgColor;
    protected Color bgColor
    {
        get { return _bgColor; }
        set
        {
            if (_bgColor.Equals(value)) { return; }
            _bgColor = value;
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
            // Hover swaps the background between the hover and idle colors through the bgColor
            // tween.
            bgColor = (_isHover) ? bgHoverColor : bgInitColor;
        }
    }

    private bool _isExpanded;
    private bool isExpaned
    {
        get { return _isExpanded; }
        set
        {
            if (_isExpanded == value) { return; }
            _isExpanded = value;
            if (LeanTween.isTweening(expandId)) { LeanTween.cancel(expandId); }
            // Tweens from the current amount, so reversing mid-expand continues from there, over
            // 0.25 s with easeOutCubic.
            expandId = LeanTween.value(gameObject, new System.Action<float>(OnExpandAmountChange), _expandAmount, (value ? 1f : 0f), 0.25f).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true).id;
        }
    }

    private float _expandAmount;
    private float expandAmount
    {
        get { return _expandAmount; }
        set
        {
            if (_expandAmount == value) { return; }
            _expandAmount = value;
            // At 0 the label bottom offset is 8 and the background's is 0. At 1 they are -20 and
            // -30, so the background extends down by 30 and the label moves 28.
            labelRectTransform.offsetMin = new Vector2(labelRectTransform.offsetMin.x, 8f - 28f * value);
            bgRectTransform.offsetMin = new Vector2(bgRectTransform.offsetMin.x, -30f * value);
        }
    }

    public string label
    {
        // Needs Awake to have found Label first.
        set { labelRectTransform.GetComponent<Text>().text = value; }
    }

    private Model.Node _node;
    public Model.Node node
    {
        get { return _node; }
        set
        {
            // Subscribes to the node's selection, so model changes drive isOn.
            _node = value;
            node.isSelectedChange.AddListener(OnIsSelecteChange);
        }
    }

    void OnIsSelecteChange(Model.Node node, bool isSelected)
    {
        isOn = isSelected;
    }

    private int labelColorId;
    private int bgColorId;
    private int expandId;

    protected override void Awake()
    {
        labelRectTransform = (RectTransform)transform.FindChild("Label");
        bgRectTransform = (RectTransform)transform.FindChild("Background");

        // Initial colors are applied directly, with no tween, and stored in the backing fields so
        // later setters compare against what is shown.
        labelRectTransform.GetComponent<Text>().color = _labelColor = (isOn) ? labelCheckedColor : labelInitColor;
        bgRectTransform.GetComponent<Image>().color = _bgColor = (isOn) ? bgCheckedColor : bgInitColor;

        onValueChanged.AddListener(OnValueChanged);
        base.Awake();
    }

    void OnExpandAmountChange(float value) { expandAmount = value; }

    /// <summary>
    /// Replaces Toggle's click handling without calling base, so isOn changes only through the
    /// model; clicking the selected node deselects it.
    /// </summary>
    public override void OnPointerClick(PointerEventData e)
    {
        if (node == null) { return; }
        if (node.parent.selectedChild == node)
        {
            node.parent.selectedChild = null;
        }
        else
        {
            node.parent.selectedChild = node;
        }
    }

    protected virtual void OnValueChanged(bool isOn)
    {
        if (node == null) { return; }
        labelColor = (isOn) ? labelCheckedColor : labelInitColor;
        bgColor = (isOn) ? bgCheckedColor : bgInitColor;
        // The backing field is cleared without a tween, so the next pointer enter applies the
        // hover color again.
        _isHover = false;

        // Only nodes with exclusive children expand, following the checked state.
        if (node.hasExclusiveChilds) { isExpaned = isOn; }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // Checked toggles keep their checked background while hovered.
        if (!isOn) { isHover = true; }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (!isOn) { isHover = false; }
    }
}
