/*
 * Draws a stack of vertical bars, one per value that has a colour. Each bar's height is
 * proportional to its value over the node's maxValue. Start builds the bars from the node's
 * settings, and Refresh restacks them from barsChange.
 */
using UnityEngine;
using UnityEngine.UI;
using Model;

public class BarsView : MonoBehaviour {
	
	public BarsTraceNode barsTraceNode;
	public BarsChange barsChange;
	private float width, height;
	private Color32[] colors;
	private float maxValue;
	private RectTransform[] bars;

	void Start () {
		
		colors = barsTraceNode.colors;
		width = barsTraceNode.width;
		height = barsTraceNode.height;
		maxValue = barsTraceNode.maxValue;

		// One bar per value that has a colour.
		bars = new RectTransform[Mathf.Min(colors.Length, barsChange.values.Length)];
		int count = 0;
		foreach( Color32 color in colors ){
			if( count == bars.Length ) break;
			RawImage bar = new GameObject().AddComponent<RawImage>();
			bar.color = color;
			bars[count++] = bar.rectTransform;
			RectTransform rect = bar.rectTransform;
			rect.anchorMin = rect.anchorMax = Vector2.zero;
			rect.sizeDelta = new Vector2(width, 10);
			rect.pivot = Vector2.zero;
			rect.anchoredPosition = new Vector2(10, 20);
			rect.SetParent( transform, false );
		}
	}

	/// <summary>
	/// Does nothing until Start has built the bars.
	/// </summary>
	public void Refresh(){

		if(bars == null)
			return;
		
		// Stacking starts 20 units up. Example: height 100, maxValue 50, values 10 and 20 give
		// bars 20 and 40 tall, at y 20 and 40.
		float h=20;
		int count = 0;
		foreach( RectTransform bar in bars ){
			float v = height * barsChange.values[count++] / maxValue;
			bar.sizeDelta = new Vector2( width, v );
			bar.anchoredPosition = new Vector2( 10, h );
			h += v;
		}
	}
}
