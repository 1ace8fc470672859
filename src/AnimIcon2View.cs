/*
 * On Start, looks up the icon by id through its node, shows the icon's texture at native pixel
 * size, then stretches width and height by the icon's scale factors.
 */
using UnityEngine;

using UnityEngine.UI;
using Model;

public class AnimIcon2View : MonoBehaviour
{
  public Model.AnimIcon2 icon;
  public Model.AnimIcons2TraceNode node;
  
  private void Start()
  {
    var _icon = node.GetIcon(icon.iconId);
    var rawimage = GetComponent<RawImage>();
    name = "Icon-" + icon.iconId;
    rawimage.texture = _icon.texture;
    rawimage.SetNativeSize();
    var t = (RectTransform) transform;
    var p = t.sizeDelta;
    t.sizeDelta = new Vector2(p.x * _icon.scaleX, p.y * _icon.scaleY);
  }
}
