/*
 * Each frame, tints the selectables named by the node's currentChanges and resets to white those
 * tinted last frame that are no longer named. Tinted selectables are tracked by full id or object
 * name so the next frame can tell which ones to reset.
 */
using UnityEngine;
using Model;
using System.Collections.Generic;

public class ColorTraceView : NodeView {
	
	private ColorTraceNode colorTraceNode;
	private Dictionary<string,Selectable> changed = new Dictionary<string,Selectable>();

	public override Node node { set {
		base.node = value;
		colorTraceNode = value as ColorTraceNode;
	}}

	void Update(){

		Dictionary<string,Selectable> newChanged = new Dictionary<string,Selectable>();
		foreach( ColorChange colorChange in colorTraceNode.currentChanges ){
			string idPreffix = colorChange.idPreffix;
			string id = colorChange.id.ToString();
			string idFull = idPreffix + id;
			// A prefix starting with an uppercase letter from A to Z tints every selectable of that
			// lowercased prefix.
			if( idPreffix[0] >= 'A' && idPreffix[0] <= 'Z' ){
				Dictionary<string,Selectable> selectables = InstantiateUtil.FindSelectables(idPreffix.ToLower());
				foreach( Selectable selectable in selectables.Values ){
					// The object's name is used as the key so each matched selectable can be reset
					// on its own later.
					idFull = selectable.name;
					if( changed.ContainsKey(idFull) )
						changed.Remove(idFull);
					selectable.tintColor = colorChange.color;
					if( !newChanged.ContainsKey(idFull) ){
						newChanged.Add(idFull, selectable);
					}
				}
			}
			else {
				Selectable selectable;
				// A selectable tracked from last frame is reused without a new lookup.
				if( changed.ContainsKey(idFull) ){
					selectable = changed[idFull];
					changed.Remove(idFull);

				}
				else {
					selectable = InstantiateUtil.FindSelectable(idPreffix, id);
				}
				// A lookup that finds nothing leaves the change unapplied and untracked.
				if( selectable != null ){
					selectable.tintColor = colorChange.color;
					if( !newChanged.ContainsKey(idFull) ){
						newChanged.Add(idFull, selectable);
					}
				}
			}
		}

		// Selectables tinted last frame but not this one go back to white.
		foreach( KeyValuePair<string,Selectable> selectable in changed ) {
			selectable.Value.tintColor = Color.white;
		}

		changed = newChanged;
	}

	void OnDisable(){
		// Disabling the view clears every tint it applied.
		foreach( KeyValuePair<string,Selectable> selectable in changed ) {
			selectable.Value.tintColor = Color.white;
		}
	}
}
