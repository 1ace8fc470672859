/*
 * Keeps one ChartView under ChartsContainer in step with the node's currentChange. It is created
 * and initialised on the first non-null change and refreshed whenever the change differs from the
 * last one seen. It is destroyed when the change turns null or this view is disabled.
 */
using UnityEngine;
using Model;

public class ChartTraceView : NodeView {
	
	private ChartTraceNode chartTraceNode;
	private ChartChange chartChange;
	private ChartView chartView;
	private GameObject chartViewPrefab;
	private Transform chartsContainer;

	public override Node node { set {
		base.node = value;
		chartTraceNode = value as ChartTraceNode;
	}}

	protected override void Start () {
		
		chartViewPrefab = Resources.Load("Prefabs/ChartView") as GameObject;
		chartsContainer = MainCanvas.instance.transform.FindChild("ChartsContainer");

		base.Start ();
	}

	void Update(){

		if(chartTraceNode == null)
			return;

		// Work happens only when currentChange differs from the last one seen, so a steady change
		// costs nothing per frame.
		if( chartTraceNode.currentChange != chartChange ){
			
			chartChange = chartTraceNode.currentChange;

			if( chartChange == null ) {
				Destroy(chartView.gameObject);
				return;
			}

			// Init builds the layout once; later changes only call Refresh.
			if( chartView == null ){
				chartView = GameObject.Instantiate(chartViewPrefab).GetComponent<ChartView>();
				chartView.transform.SetParent( chartsContainer, false );
				chartView.transform.SetAsLastSibling();
				chartView.chartTraceNode = chartTraceNode;
				chartView.Init();
			}
			chartView.chartChange = chartChange;
			chartView.Refresh();
		}
	}

	void OnDisable(){
		if( chartView != null )
			Destroy( chartView.gameObject );
	}
}
