/*
 * A MenuToggle with a white-based palette; on a value change it recolors without a node check and
 * without expanding.
 */
using UnityEngine;
using UnityEngine.UI;

public class SubmenuToggle : MenuToggle
{
    protected override void Awake()
    {
        // The palette is set before base.Awake, which paints the initial colors from it.
        labelInitColor = Color.black;
        labelCheckedColor = Color.black;
        bgInitColor = new Color32(255, 255, 255, 128);
        bgHoverColor = new Color32(255, 255, 255, 191);
        bgCheckedColor = new Color32(255, 255, 255, 255);

        base.Awake();
    }

    protected override void OnValueChanged(bool isOn)
    {
        labelColor = (isOn) ? labelCheckedColor : labelInitColor;
        bgColor = (isOn) ? bgCheckedColor : bgInitColor;
        _isHover = false;
    }
}
