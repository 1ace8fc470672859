using System.Collections.Generic;
using UnityEngine;
using Model;

/* 
 * Instantiates all needed and draws lines from source to destination
 */
public class LineTraceView : NodeView, IPostRenderView { // the linetrace view draws in post rendering
	private LineTraceNode lineTraceNode; // model
	private List<Selectable> drawedItems = new List<Selectable>(); // used for resetting

	// inst
	public override Model.Node node {
		set {
			base.node = value;
			lineTraceNode = value as LineTraceNode;
		}
	}

	// view
	public void OnPostRender() {
		if (!lineTraceNode.isLoaded) // if not yet loaded
			return;

		// cleanup
		foreach (Selectable selectedItem in drawedItems) if (selectedItem != null) selectedItem.Reset();
		drawedItems.Clear();

		GL.PushMatrix(); // get camera data and set it to opengl
		// From here on, GL coordinates are in screen pixels, which matches currentCenter and
		// currentRadius.
		GL.LoadPixelMatrix();

		try {
			Selectable from, to;
			LineParams lineParams;
			foreach (LineChange currentChange in lineTraceNode.currentChanges) { // get changes
				lineParams = lineTraceNode.GetLineParams(currentChange.styleId);				
				from = InstantiateUtil.FindSelectable(currentChange.id1Preffix, currentChange.id1.ToString()); // find item that the line comes from
				if (from != null) {
					if (!from.isViewportParamsCalculated) { // calculate its params if it had not applied yet
						from.CalculateViewportParams();
						// from is recorded only when it is computed here, while to is recorded
						// every time, so it can appear in the list twice.
						drawedItems.Add(from);
					}
					if (lineParams.fromCircle && !from.isOutsideViewport && !from.isRadiusToLarge) { // if we need to draw its circle
						GLDrawing.DrawCircle(from.currentCenter, from.currentRadius, lineParams); // then draw it
					}
					// An id2 of -1 means the agent has no target, so only the source circle is
					// drawn.
					if (currentChange.id2 != -1) { // draw line if walker didnt finish its path
						to = InstantiateUtil.FindSelectable(currentChange.id2Preffix, currentChange.id2.ToString());	// find item where the line should end
						if (to != null) {
							if (!to.isViewportParamsCalculated) { // calculate its params if it had not applied yet
								to.CalculateViewportParams();
							}
							if (lineParams.toCircle && !to.isOutsideViewport && !to.isRadiusToLarge) { // if we need to draw its circle
								GLDrawing.DrawCircle(to.currentCenter, to.currentRadius, lineParams); // then draw it
							}						
							drawedItems.Add(to);
							if (!from.isOutsideViewport && !to.isOutsideViewport) { // if end coordinates are not in an outside canvas drawed space
								DrawLine(from, to, lineParams); // draw a line between two items									
							}						
						}
					}
				}
			}
		} catch (MetisException ex) {
			Debug.LogError(ex.Message);
		} finally {
			// The matrix is always popped, even if an exception occurs, so the GL stack stays
			// balanced.
			GL.PopMatrix();
		}		
	}

	// calculates and draws line from part of source item to part of destination item
	private void DrawLine(Selectable from, Selectable to, LineParams lineParams) {
		float distance = Vector2.Distance(from.currentCenter, to.currentCenter); // distnace between items
		// The lerp fraction is the cut length divided by the distance. A radius of 10 at a
		// distance of 100 starts the line 10% of the way along, at the circle's edge. A distance
		// of 0 divides by zero.
		Vector2 lineFrom = Vector2.Lerp(from.currentCenter, to.currentCenter, (lineParams.fromArrowDistance != -1 ? lineParams.fromArrowDistance : from.currentRadius) / distance); // interpolate beetween starting point and destination item using distance HOWEVER, it interpolates from the central point of the first item, so we need to cut the part of a circle that fits inside the from item
		Vector2 lineTo = Vector2.Lerp(to.currentCenter, from.currentCenter, (lineParams.toArrowDistance != -1 ? lineParams.toArrowDistance : to.currentRadius) / distance); // the same as above, but from the destination item to the from item
		GLDrawing.DrawLine(new Vector3(lineFrom.x, lineFrom.y, 0), new Vector3(lineTo.x, lineTo.y, 0), lineParams); // draw line
	}

	// init
	protected override void Start() {
		// This registers with the camera controller, which calls OnPostRender on this view. It is
		// removed again in OnDisable.
		Camera.main.GetComponent<CameraMoveController>().AddPostRenderView(this); // register for post render
		base.Start();
	}

	// when exiting, get it all done
	void OnDisable() {
		foreach (Selectable selectedItem in drawedItems)
			if (selectedItem != null) selectedItem.Reset();
		drawedItems.Clear();
		if (Camera.main != null && Camera.main.GetComponent<CameraMoveController>() != null)
			Camera.main.GetComponent<CameraMoveController>().RemovePostRenderView(this);
	}
}
