using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Model;

/*
 * Shows icons above the source items, analogous to ball bubbles in comic strips
 */
public class IconsTraceView : NodeView {

	private IconsTraceNode iconsTraceNode; // model 
	private GameObject containerPrefab; // IconsView prefab
	private Canvas canvas; // the place where icons are showed
	private Camera cam;
	private Dictionary<string, Container> containers = new Dictionary<string, Container>();
	private Transform iconsContainer;

	// model
	public override Model.Node node {
		set {
			base.node = value;
			iconsTraceNode = value as IconsTraceNode;
		}		
	}

	// initialization
	protected override void Start() {
		containerPrefab = Resources.Load("Prefabs/IconsView") as GameObject;
		canvas = MainCanvas.instance;
		iconsContainer = canvas.transform.FindChild("IconsConatiner");
		cam = Camera.main;
		base.Start();
	}

	// called on update
	void Update() {				
		// This starts as the set of containers kept this frame and becomes the live set at the
		// end. Anything left in the old set is destroyed.
		Dictionary<string, Container> containersToRemove = new Dictionary<string, Container>();
		Container container;
		Selectable selectable;
		Vector3 viewportPosition;
		string id1;

		var iconsChanges = iconsTraceNode.currentChanges;
		foreach (var iconsChange in iconsChanges) { // get icons to show			
			id1 = iconsChange.id1Preffix + iconsChange.id1;
		
			// get center of a target wich icons are to be showed (source item where ball came from)
			selectable = InstantiateUtil.FindSelectable(iconsChange.id1Preffix, iconsChange.id1.ToString());
			if (selectable == null) continue; // the source item is not on stage
			// The pixel offsets are multiplied by the canvas scale factor and then turned into
			// viewport units, so the icons sit at a fixed screen distance above the target.
			viewportPosition = cam.WorldToViewportPoint(selectable.transform.position + selectable.selectionCenter) + cam.ScreenToViewportPoint(new Vector2(iconsTraceNode.hOffset * canvas.scaleFactor, iconsTraceNode.vOffset * canvas.scaleFactor));
			// if icon center is visible
			if (viewportPosition.z > 0 && viewportPosition.x > 0 && viewportPosition.x < 1 && viewportPosition.y > 0 && viewportPosition.y < 1) {
				
				if (containers.ContainsKey(id1)) { // if icons are showing allready, refresh it
					container = containers[id1];
					container.view.iconsChange = iconsChange;
					containers.Remove(id1);
				} else if (containersToRemove.ContainsKey(id1)) { // if icons are showing allready, refresh it
					container = containersToRemove[id1];
					container.view.iconsChange = iconsChange;
					containersToRemove.Remove(id1);
				} else { // if these icons are not shown yet, create them 
					container = new Container(Instantiate<GameObject>(containerPrefab), id1);
					container.transform.SetParent(iconsContainer, false);
					container.transform.SetAsLastSibling();
					container.view.gap = iconsTraceNode.gap;
					container.view.node = iconsTraceNode;
					container.view.iconsChange = iconsChange;
				}
				
				// set icons position based on target center position
				container.transform.anchorMin = viewportPosition;
				container.transform.anchorMax = viewportPosition;

				if (!containersToRemove.ContainsKey(id1))
					containersToRemove.Add(id1, container);
			}
		}

		// destroy icons that are'nt visible anymore
		foreach (KeyValuePair<string, Container> item in containers)
			Destroy(item.Value.gameObject);
		// Containers still in the old dictionary were not visible this frame, and were destroyed
		// just above.
		containers = containersToRemove;
	}

	// cleanup on disable
	void OnDisable() {
		foreach (KeyValuePair<string, Container> item in containers)
			Destroy(item.Value.gameObject);
		containers.Clear();
	}

	// for easier work with containers
	private class Container {
		public GameObject gameObject;
		public RectTransform transform;
		public IconsView view;
		public Container(GameObject gameObject, string targetId) {
			this.gameObject = gameObject;
			view = gameObject.GetComponent<IconsView>();
			transform = gameObject.GetComponent<RectTransform>();
			gameObject.name = "Icons " + targetId;
		}
	}
}
