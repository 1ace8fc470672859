/*
 * Shows one animated icon as a child RawImage of this object. Assigning a different AnimIcon
 * through animIconChange rebuilds the image from the texture and scale that node returns for its
 * iconId.
 */
using UnityEngine;
using UnityEngine.UI;
using Model;

public class AnimIconView : MonoBehaviour {
	
	public AnimIcon _animIconChange;
	private RawImage iconImg;
	public AnimIconsTraceNode node;

	public AnimIcon animIconChange { set {
		// An unchanged value returns early, so per-frame reassignment does not rebuild the image.
		if( _animIconChange == value ) return;
		_animIconChange = value;
		Refresh();
	}}

	public void Refresh(){

		if( iconImg )
			Destroy( iconImg.gameObject );

		Icon icon = node.GetIcon(_animIconChange.iconId);

		iconImg = new GameObject().AddComponent<RawImage>();
		iconImg.name = "Icon-" + _animIconChange.iconId;
		iconImg.texture = icon.texture;
		iconImg.SetNativeSize();

		RectTransform rectTranform = iconImg.rectTransform;
		rectTranform.anchorMax = rectTranform.anchorMin = new Vector2(.5f,.5f);
		rectTranform.anchoredPosition = Vector2.zero;

		Vector2 sizeDelta = rectTranform.sizeDelta;
		rectTranform.sizeDelta = new Vector2( sizeDelta.x*icon.scaleX, sizeDelta.y*icon.scaleY );

		rectTranform.SetParent( transform, false );
	}

}
