/*
 * Each frame, places a UI container over the screen for every visible trace in the node's
 * currentTraces, keyed by animId. Animated traces blend between two selectables' screen points by
 * progress; the others stay on one selectable. Containers placed last frame are kept in
 * containers. Update moves each one it reuses out of that dictionary into newContainers, destroys
 * whatever is left, then swaps the two. Start must fill animNode, the prefab, canvas and camera
 * before Update uses them.
 */
using UnityEngine;
using Model;
using System.Collections.Generic;

public class AnimIcons2TraceView : NodeView {
	
	private AnimIcons2TraceNode animNode;
	private GameObject containerPrefab;
	private Canvas canvas;
	private Camera cam;
	/// <summary>
	/// Containers placed in the previous frame, keyed by animId. Update replaces this dictionary
	/// each frame with the ones it placed again.
	/// </summary>
	private Dictionary<int,Container> containers = new Dictionary<int,Container>();

	protected override void Start () {
		
		animNode = node as AnimIcons2TraceNode;
		containerPrefab = Resources.Load("Prefabs/AnimIcon2View") as GameObject;
		canvas = MainCanvas.instance;
		cam = Camera.main;

		base.Start ();
	}

	void Update(){

		// Holds the containers reused or created this frame; anything still in containers after
		// the loop was not placed again.
		Dictionary<int,Container> newContainers = new Dictionary<int,Container>();
		foreach( AnimIcon2 animIcon in animNode.currentTraces ){
			Selectable selectable0, selectable1;

			if( animIcon.isAnim ){
				selectable0 = InstantiateUtil.FindView( animIcon.id1Preffix, animIcon.id1.ToString() ).GetComponent<Selectable>();

				// An id2 of -1 means no second target, so the icon starts and ends on the same
				// selectable.
				if( animIcon.id2 != -1 )
					selectable1 = InstantiateUtil.FindView( animIcon.id2Preffix, animIcon.id2.ToString() ).GetComponent<Selectable>();
				else
					selectable1 = selectable0;

				Vector3 pos0 = cam.WorldToViewportPoint(selectable0.transform.position + selectable0.selectionCenter);
				Vector3 pos1 = cam.WorldToViewportPoint(selectable1.transform.position + selectable1.selectionCenter);

				// The offsets are in canvas units; multiplying by scaleFactor turns them into
				// pixels before they are converted to viewport space.
				if( animIcon.xStart != 0 || animIcon.yStart != 0 )
					pos0 += cam.ScreenToViewportPoint( new Vector2( animIcon.xStart*canvas.scaleFactor, animIcon.yStart*canvas.scaleFactor ) );

				if( animIcon.xEnd != 0 || animIcon.yEnd != 0 )
					pos1 += cam.ScreenToViewportPoint( new Vector2( animIcon.xEnd*canvas.scaleFactor, animIcon.yEnd*canvas.scaleFactor ) );

				// Example: a progress of 0.25 puts the icon a quarter of the way from pos0 to
				// pos1. The blended z is then used to tell whether the point is in front of the
				// camera.
				Vector3 pos = Vector3.Lerp( pos0, pos1, animIcon.progress );

				// Only points in front of the camera and strictly inside the viewport get a
				// container. An off-screen icon is not added to newContainers, so its old
				// container is destroyed below.
				if( pos.z > 0 && pos.x > 0 && pos.x < 1.0f && pos.y > 0 && pos.y < 1.0f ){
					
					int contId = animIcon.animId;
					Container container;
					if( containers.ContainsKey(contId) ){
						container = containers[contId];
						container.view.icon = animIcon;
						containers.Remove(contId);
					}
					else if( newContainers.ContainsKey(contId) ){
						container = newContainers[contId];
						container.view.icon = animIcon;
						newContainers.Remove(contId);
					}
					else {
						container = new Container( GameObject.Instantiate(containerPrefab), contId );
						container.transform.SetParent(canvas.transform, false);
						// Index 0 puts the container first among the canvas children, so it is
						// drawn behind the others.
						container.transform.SetSiblingIndex(0);
						container.view.node = animNode;
						container.view.icon = animIcon;
					}
					container.transform.anchorMin = pos;
					container.transform.anchorMax = pos;

					if( !newContainers.ContainsKey(contId) ){
						newContainers.Add( contId, container );
					}
				}
			}
			else {
				// A non-animated trace stays on the first selectable, moved only by the start
				// offset.
				selectable0 = InstantiateUtil.FindView( animIcon.id1Preffix, animIcon.id1.ToString() ).GetComponent<Selectable>();
				Vector3 pos = cam.WorldToViewportPoint(selectable0.transform.position+selectable0.selectionCenter);
				if( animIcon.xStart != 0 || animIcon.yStart != 0 )
					pos += cam.ScreenToViewportPoint( new Vector2( animIcon.xStart*canvas.scaleFactor, animIcon.yStart*canvas.scaleFactor ) );
				if( pos.z > 0 && pos.x > 0 && pos.x < 1.0f && pos.y > 0 && pos.y < 1.0f ){
					
					int contId = animIcon.animId;
					Container container;
					if( containers.ContainsKey(contId) ){
						container = containers[contId];
						container.view.icon = animIcon;
						containers.Remove(contId);
					}
					else if( newContainers.ContainsKey(contId) ){
						container = newContainers[contId];
						container.view.icon = animIcon;
						newContainers.Remove(contId);
					}
					else {
						container = new Container( GameObject.Instantiate(containerPrefab), contId );
						container.transform.SetParent(canvas.transform, false);
						container.transform.SetSiblingIndex(0);
						container.view.node = animNode;
						container.view.icon = animIcon;
					}
					container.transform.anchorMin = pos;
					container.transform.anchorMax = pos;

					if( !newContainers.ContainsKey(contId) ){
						newContainers.Add( contId, container );
					}
				}
			}
		}

		foreach( KeyValuePair<int,Container> container in containers ) {
			Destroy( container.Value.gameObject );
		}

		// Handing over the dictionary of placed containers lets the next frame find them by
		// animId.
		containers = newContainers;
	}

	/// <summary>
	/// Destroys containers on disable and forgets them, so they are made again on re-enable.
	/// </summary>
	void OnDisable(){
		foreach( KeyValuePair<int,Container> container in containers ) {
			Destroy( container.Value.gameObject );
		}
		containers.Clear();
	}

	class Container {
		
		public GameObject gameObject;
		public RectTransform transform;
		public AnimIcon2View view;
		public List<Vector3> hist = new List<Vector3>();

		public Container(GameObject gameObject, int id){
			this.gameObject = gameObject;
			this.view = gameObject.GetComponent<AnimIcon2View>();
			this.transform = gameObject.GetComponent<RectTransform>();
			this.gameObject.name = "Anim Icon " + id;
		}
	}
}
