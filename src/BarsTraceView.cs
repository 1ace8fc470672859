/*
 * Each frame, shows a stacked-bar gauge over each selectable named in the node's currentChanges,
 * keyed by idPreffix plus id. Gauges from the last frame are moved into newChanged when they are
 * seen again. Unseen or off-screen ones are destroyed, and then the dictionaries are swapped. Each
 * gauge's BarsView gets the latest change and is refreshed every frame.
 */
using UnityEngine;
using Model;
using System.Collections.Generic;

public class BarsTraceView : NodeView {
	
	private BarsTraceNode barsTraceNode;
	private GameObject barsContainerPrefab;
	private Canvas canvas;
	private Camera cam;
	/// <summary>
	/// Gauges placed last frame, keyed by prefix and id joined without a separator.
	/// </summary>
	private Dictionary<string,SelectableAndBars> changed = new Dictionary<string,SelectableAndBars>();

	public override Node node { set {
		base.node = value;
		barsTraceNode = value as BarsTraceNode;
	}}

	protected override void Start () {
		
		barsContainerPrefab = Resources.Load("Prefabs/BarsView") as GameObject;
		canvas = MainCanvas.instance;
		cam = Camera.main;

		base.Start ();
	}

	void Update(){

		Dictionary<string,SelectableAndBars> newChanged = new Dictionary<string,SelectableAndBars>();
		foreach( BarsChange barsChange in barsTraceNode.currentChanges ){
			string id = barsChange.idPreffix + barsChange.id;
			Selectable selectable = InstantiateUtil.FindView( barsChange.idPreffix, barsChange.id.ToString() ).GetComponent<Selectable>();
			Vector3 pos = cam.WorldToViewportPoint(selectable.transform.position + selectable.selectionCenter);
			// Only selectables in front of the camera and inside the viewport get a gauge.
			if( pos.z > 0 && pos.x > 0 && pos.x < 1.0f && pos.y > 0 && pos.y < 1.0f ){
				SelectableAndBars sb;
				if( changed.ContainsKey(id) ){
					sb = changed[id];
					sb.barsView.barsChange = barsChange;
					changed.Remove(id);
				}
				else if( newChanged.ContainsKey(id) ){
					sb = newChanged[id];
					sb.barsView.barsChange = barsChange;
					newChanged.Remove(id);
				}
				else {
					GameObject barsContainer = GameObject.Instantiate(barsContainerPrefab);
					RectTransform barsContainerTrans = barsContainer.GetComponent<RectTransform>();
					barsContainerTrans.SetParent(canvas.transform, false);
					barsContainerTrans.SetSiblingIndex(0);
					// The extra 20 and 30 leave room for BarsView's bars, which start 10 units
					// from the left and 20 from the bottom.
					barsContainerTrans.sizeDelta = new Vector2(barsTraceNode.width+20, barsTraceNode.height+30);
					sb = new SelectableAndBars( selectable, barsContainer );
					sb.barsView.barsChange = barsChange;
					sb.barsView.barsTraceNode = barsTraceNode;
				}
				sb.rectTransform.anchorMin = pos;
				sb.rectTransform.anchorMax = pos;
				// On a gauge created this frame, this returns early because BarsView.Start has not
				// yet built its bars. Later frames resize the bars to the current values.
				sb.barsView.Refresh();
				if( !newChanged.ContainsKey(id) ){
					newChanged.Add( id, sb );
				}
			}
		}

		// Gauges not placed again this frame are destroyed with their container.
		foreach( KeyValuePair<string,SelectableAndBars> sb in changed ) {
			Destroy( sb.Value.barsContainer );
		}

		changed = newChanged;
	}

	/// <summary>
	/// Destroys gauges on disable and forgets them, so they are made again on enable.
	/// </summary>
	void OnDisable(){
		foreach( KeyValuePair<string,SelectableAndBars> sb in changed ) {
			Destroy( sb.Value.barsContainer );
		}
		changed.Clear();
	}

	class SelectableAndBars {
		public Selectable selectable;
		public GameObject barsContainer;
		public BarsView barsView;
		public RectTransform rectTransform;

		public SelectableAndBars(Selectable selectable, GameObject barsContainer){
			this.selectable = selectable;
			this.barsContainer = barsContainer;
			this.barsView = barsContainer.GetComponent<BarsView>();
			this.rectTransform = barsContainer.GetComponent<RectTransform>();
		}
	}
}
