using UnityEngine;
using UnityEngine.UI;
using Model;

/* 
 * Takes icon ids and shows them in horizontal line above it's target parent
 */
public class IconsView : MonoBehaviour {	
	private IconsChange _iconsChange; // icon id's to show
	public IconsTraceNode node; // model reference
	public float gap; // gap beethween icons

	// icon id's
	public IconsChange iconsChange {
		set {
			if (_iconsChange == value)
				return;
			_iconsChange = value;
			Refresh(); // show icons based on ids
		}
	}

	// remove previusly created icons and create new set
	public void Refresh() {				
		int childrenCount = this.transform.childCount;		
		// The children are copied first so that destroying them does not change the transform
		// while it is being enumerated.
		GameObject[] childrenObjects = new GameObject[childrenCount];
		int childrenIndex = 0;
		foreach (Transform child in this.transform) // get existing icons
			childrenObjects[childrenIndex++] = child.gameObject;
		foreach (GameObject childObject in childrenObjects) // destroy them
			Destroy(childObject);
		 
		// parametrs for icons
		RawImage rawImage;
		RectTransform transform;
		Vector2 size;
		float totalWidth = 0; // used to put every next icon on the end of previous
		childrenIndex = 0;
		// An icon that fails to load stops the loop, so only the icons before it are shown.
		try { // if not all icons are loaded, throw exception here
			foreach (int id in _iconsChange.iconIds) { // for currently created icons ids
				Icon icon = node.GetIcon(id); // get icon by id								
				// icon constructor
				rawImage = new GameObject().AddComponent<RawImage>();
				rawImage.name = "Icon-" + id;
				rawImage.texture = icon.texture;
				rawImage.SetNativeSize();
				transform = rawImage.rectTransform;
				transform.anchorMin = transform.anchorMax = Vector2.zero;
				transform.pivot = Vector2.zero;
				transform.anchoredPosition = new Vector2(totalWidth, 0);
				size = transform.sizeDelta;
				transform.sizeDelta = new Vector2(size.x * icon.scaleX, size.y * icon.scaleY);
				// The advance uses the texture width times the scale plus the gap. For example, a
				// 32-pixel texture at scale 0.5 with gap 4 moves the next icon 20 pixels to the
				// right.
				totalWidth += rawImage.texture.width * icon.scaleX + gap;
				transform.SetParent(this.transform, false);
			}
		} catch (MetisException ex) {
			Debug.LogError(ex.Message);
		}
	}
}
