/*
 * Each frame, places an AnimIconView container over the screen for every visible trace in the
 * node's currentTraces, keyed by fullId. Each icon is blended between the screen points of its two
 * selectables by progress. Containers kept from the last frame are moved into newContainers when
 * placed again. Those left over are destroyed, and then the dictionaries are swapped. The node
 * setter caches the typed node that Update reads.
 */
using UnityEngine;
using Model;
using System.Collections.Generic;

public class AnimIconsTraceView : NodeView {
	
	private AnimIconsTraceNode animIconsTraceNode;
	private GameObject containerPrefab;
	private Canvas canvas;
	private Camera cam;
	/// <summary>
	/// Containers placed in the previous frame, keyed by the trace's fullId.
	/// </summary>
	private Dictionary<string,Container> containers = new Dictionary<string,Container>();

	public override Node node { set {
		base.node = value;
		// Holds the node as an AnimIconsTraceNode, or null when it is some other Node type.
		animIconsTraceNode = value as AnimIconsTraceNode;
	}}

	protected override void Start () {
		
		containerPrefab = Resources.Load("Prefabs/AnimIconView") as GameObject;
		canvas = MainCanvas.instance;
		cam = Camera.main;

		base.Start ();
	}

	void Update(){

		Dictionary<string,Container> newContainers = new Dictionary<string,Container>();
		foreach( AnimIcon animIcon in animIconsTraceNode.currentTraces ){
			Selectable selectable0, selectable1;

			selectable0 = InstantiateUtil.FindView( animIcon.id1Preffix, animIcon.id1.ToString() ).GetComponent<Selectable>();
			selectable1 = InstantiateUtil.FindView( animIcon.id2Preffix, animIcon.id2.ToString() ).GetComponent<Selectable>();
			Vector3 pos0 = cam.WorldToViewportPoint(selectable0.transform.position + selectable0.selectionCenter);
			Vector3 pos1 = cam.WorldToViewportPoint(selectable1.transform.position + selectable1.selectionCenter);
			// Example: progress 0.5 places the icon halfway between the two selectables' screen
			// points.
			Vector3 pos = Vector3.Lerp( pos0, pos1, animIcon.progress );
			// A point behind the camera (z not above 0) or outside the 0 to 1 viewport range gets
			// no container this frame.
			if( pos.z > 0 && pos.x > 0 && pos.x < 1.0f && pos.y > 0 && pos.y < 1.0f ){

				string contId = animIcon.fullId;
				Container container;
				if( containers.ContainsKey(contId) ){
					container = containers[contId];
					container.view.animIconChange = animIcon;
					containers.Remove(contId);
				}
				else if( newContainers.ContainsKey(contId) ){
					container = newContainers[contId];
					container.view.animIconChange = animIcon;
					newContainers.Remove(contId);
				}
				else {
					container = new Container( GameObject.Instantiate(containerPrefab), contId );
					container.transform.SetParent(canvas.transform, false);
					container.transform.SetSiblingIndex(0);
					container.view.node = animIconsTraceNode;
					container.view.animIconChange = animIcon;
				}
				container.transform.anchorMin = pos;
				container.transform.anchorMax = pos;

				if( !newContainers.ContainsKey(contId) ){
					newContainers.Add( contId, container );
				}
			}
		}

		// Leftover containers belong to traces that vanished or went off screen.
		foreach( KeyValuePair<string,Container> container in containers ) {
			Destroy( container.Value.gameObject );
		}

		containers = newContainers;
	}

	/// <summary>
	/// Destroys live containers when the view is disabled and forgets them.
	/// </summary>
	void OnDisable(){
		foreach( KeyValuePair<string,Container> container in containers ) {
			Destroy( container.Value.gameObject );
		}
		containers.Clear();
	}

	class Container {
		
		public GameObject gameObject;
		public RectTransform transform;
		public AnimIconView view;

		public Container(GameObject gameObject, string targetId){
			this.gameObject = gameObject;
			this.view = gameObject.GetComponent<AnimIconView>();
			this.transform = gameObject.GetComponent<RectTransform>();
			this.gameObject.name = "Anim Icon " + targetId;
		}
	}
}
