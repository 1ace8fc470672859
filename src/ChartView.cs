/*
 * Builds a chart of numBars columns, each a stack of numValues coloured bars. It has optional x
 * and y labels and a max-value caption, all sized and anchored from the node's settings. Init must
 * run once before Refresh. Refresh resizes the bars from chartChange.values, which are laid out
 * column by column.
 */
using UnityEngine;
using UnityEngine.UI;
using Model;

public class ChartView : MonoBehaviour {
	
	public ChartTraceNode chartTraceNode;
	public ChartChange chartChange;

	private Color32[] colors;
	private float barWidth, barHeight, barGap, padding, maxValue;
	private int numBars, numValues;
	private RectTransform[] bars;
	private Text xLabel, yLabel;
	private bool isMultiXLabels, isXLabel, isYLabel, isMaxValueVisible;
	private float xLabelDistance, yLabelDistance;
	private float yLabelHeight, xLabelHeight;
	private int xLabelFontSize, yLabelFontSize;
	private float maxValueHeight;

	public void Init () {
		
		colors = chartTraceNode.colors;
		barWidth = chartTraceNode.barWidth;
		barHeight = chartTraceNode.barHeight;
		barGap = chartTraceNode.barGap;
		padding = chartTraceNode.padding;
		maxValue = chartTraceNode.maxValue;
		numBars = chartTraceNode.numBars;
		numValues = chartTraceNode.numValues;
		xLabelDistance = chartTraceNode.xLabelDistance;
		yLabelDistance = chartTraceNode.yLabelDistance;
		xLabelFontSize = chartTraceNode.xLabelFontSize;
		yLabelFontSize = chartTraceNode.yLabelFontSize;

		bars = new RectTransform[numBars*numValues];

		isXLabel = chartTraceNode.xLabel != null || chartTraceNode._xLabels != null;
		isYLabel = chartTraceNode.yLabel != null;
		isMultiXLabels = chartTraceNode._xLabels != null;
		isMaxValueVisible = chartTraceNode.isMaxValueVisible;
		// Label space grows with distance and with font size above 12. Example: distance 5 and
		// font 14 give 5 + 1 + 14 - 12 = 8.
		xLabelHeight = isXLabel ? xLabelDistance + 1 + xLabelFontSize - 12 : 0;
		yLabelHeight = isYLabel ? yLabelDistance + 1 + yLabelFontSize - 12 : 0;
		maxValueHeight = isMaxValueVisible ? 10 : 0;

		RectTransform rect = GetComponent<RectTransform>();

		// Example width: no y label, padding 5, barWidth 10, barGap 2 and 3 bars give 0 + 10 + 36
		// - 2 = 44, with the trailing gap dropped.
		rect.sizeDelta = new Vector2( yLabelHeight + padding*2 + (barWidth+barGap)*numBars - barGap, maxValueHeight + xLabelHeight + padding*2 + barHeight );

		// The letters l and c pick left or centre, or else right; t and m pick top or middle, or
		// else bottom. The chosen point serves as anchor and pivot.
		string align = chartTraceNode.align.ToLower();
		float x=1, y=0;
		if( align.IndexOf("l") != -1 ){ // left
			x = 0;
		} else if( align.IndexOf("c") != -1 ){ // center
			x = .5f;
		}
		if( align.IndexOf("t") != -1 ){ // top
			y = 1;
		} else if( align.IndexOf("m") != -1 ){ // middle
			y = .5f;
		}

		rect.anchorMax = rect.anchorMin = rect.pivot = new Vector2(x,y);
		// Offsets are negated on a right or top edge, so positive values move the chart inward
		// from that edge.
		rect.anchoredPosition = new Vector2( x==1 ? -chartTraceNode.hOffset : chartTraceNode.hOffset, y==1 ? -chartTraceNode.vOffset : chartTraceNode.vOffset );

		if( isXLabel ){
			xLabel = transform.FindChild("XLabel").GetComponent<Text>();
			if( !isMultiXLabels ) {
				xLabel.text = chartTraceNode.xLabel;
				xLabel.fontSize = xLabelFontSize;
				xLabel.rectTransform.anchoredPosition = new Vector2( xLabelHeight + yLabelHeight + padding, xLabelHeight + padding - xLabelDistance );
				// The height uses integer division: font 14 gives 14*4/3 = 18.
				xLabel.rectTransform.sizeDelta = new Vector2( rect.sizeDelta.x - 2*padding - yLabelHeight, xLabelFontSize*4/3 );
			}
		} else {
			Destroy( transform.FindChild("XLabel").gameObject );
		}

		if( isYLabel ){
			yLabel = transform.FindChild("YLabel").GetComponent<Text>();
			yLabel.text = chartTraceNode.yLabel;
			yLabel.fontSize = yLabelFontSize;
			yLabel.rectTransform.anchoredPosition = new Vector2( yLabelHeight + padding - yLabelDistance, xLabelHeight + padding );
			yLabel.rectTransform.sizeDelta = new Vector2( barHeight, yLabelFontSize*4/3 );
			// Turned 90 degrees so the label runs up the bar height.
			yLabel.rectTransform.rotation = Quaternion.Euler(0,0,90);
		} else {
			Destroy( transform.FindChild("YLabel").gameObject );
		}

		RectTransform maxValueRectTransform = (RectTransform)transform.FindChild("MaxValue");
		if(isMaxValueVisible) {
			maxValueRectTransform.gameObject.SetActive(true);
			maxValueRectTransform.offsetMin = new Vector2( yLabelHeight + padding, -padding-maxValueHeight );
			maxValueRectTransform.offsetMax = new Vector2( -padding, 0 );
			// Appends maxValue to whatever caption text the prefab already holds.
			maxValueRectTransform.GetComponentInChildren<Text>().text += maxValue;
		}
		else {
			Destroy( maxValueRectTransform.gameObject );
		}

		int count = 0;
		for( int b=0; b < numBars; b++ ){
			
			if( isMultiXLabels ){
				// Each column gets a copy of the XLabel template, shifted half a gap left and one
				// column wide. The template itself is destroyed after the loop.
				Text multiXLabel = Instantiate( xLabel );
				multiXLabel.text = chartTraceNode._xLabels[b];
				multiXLabel.fontSize = xLabelFontSize;
				multiXLabel.transform.SetParent( transform, false );
				multiXLabel.rectTransform.anchoredPosition = new Vector2( yLabelHeight+padding+b*(barWidth+barGap) - barGap/2, xLabelHeight + padding - xLabelDistance );
				multiXLabel.rectTransform.sizeDelta = new Vector2( (barWidth+barGap), xLabelFontSize*4/3 );
			}

			for( int v=0; v < numValues; v++ ){
				RawImage bar = new GameObject("Bar-"+b+"-Value-"+v).AddComponent<RawImage>();
				bar.color = colors[v];
				// Index b*numValues+v, the same order Refresh reads chartChange.values in.
				bars[count++] = bar.GetComponent<RectTransform>();
				RectTransform rectTransform = bar.rectTransform;
				rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
				rectTransform.sizeDelta = new Vector2(barWidth, 10);
				rectTransform.pivot = Vector2.zero;
				rectTransform.anchoredPosition = new Vector2(yLabelHeight + padding + b*(barWidth+barGap), maxValueHeight + xLabelHeight + padding);
				rectTransform.SetParent( transform, false );
			}
		}

		if( isMultiXLabels ){
			Destroy( xLabel.gameObject );
		}
	}

	public void Refresh(){

		if(bars == null)
			return;

		int count = 0;
		for( int b=0; b < numBars; b++ ){
			float h = xLabelHeight + padding;
			for( int v=0; v < numValues; v++ ){
				RectTransform rect = bars[count];
				// Example: barHeight 100, maxValue 50 and a value of 25 give a bar 50 tall,
				// stacked on the ones below it.
				float value = barHeight * chartChange.values[count++] / maxValue;
				rect.sizeDelta = new Vector2( barWidth, value );
				rect.anchoredPosition = new Vector2( yLabelHeight + padding + b*(barWidth+barGap), h );
				h += value;
			}
		}
	}
}
