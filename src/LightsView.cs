using UnityEngine;
using Model;

/*
 * Show traffic ligths with model {LightsNode}
 */
public class LightsView : NodeView {

	private Material red, yellow, green, phaseMaterial; // material for lighting
	private Material[] materials;
	private LightsNode lightsNode;
	private string phase;

	// init
	public override Model.Node node {
		get {
			return base.node;
		}
		set {
			base.node = value;
			lightsNode = (LightsNode)node;
			if (lightsNode != null)
				lightsNode.phaseChange.AddListener(OnPhaseChange);
		}
	}

	// init
	protected override void Start() {
		base.Start();
		Renderer renderer = GetComponentInChildren<Renderer>();
		if (renderer != null) {
			// Reading renderer.materials gives per-renderer instances, which is why the names end
			// in " (Instance)".
			materials = renderer.materials;
			foreach (Material material in materials) {
				switch (material.name) { // find in prefab materials ending with ' (Instance)'
				case "traffic light red (Instance)":
					red = material;
					// The emission keyword has to be enabled, or the _EmissionColor values set
					// later have no visible effect.
					red.EnableKeyword("_EMISSION");
					break;
				case "traffic light yellow (Instance)":
					yellow = material;
					yellow.EnableKeyword("_EMISSION");
					break;
				case "traffic light green (Instance)":
					green = material;
					green.EnableKeyword("_EMISSION");
					break;
				}
				// The search stops once all three colours have been found.
				if (red != null && yellow != null && green != null)
					break;
			}
			// sets material to all objects that have the same material as RedLightParent object, otherwise it would be white
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				r.materials = materials;
		}
	}

	// when changing phase, the lights on renderreder are enabled based on phase, colorized
	private void OnPhaseChange(string phase) {
		this.phase = phase;
		// The previous phase's lamp is turned dark before the new lamp is lit, so only one lamp
		// glows at a time.
		if (phaseMaterial != null)
			phaseMaterial.SetColor("_EmissionColor", Color.black);
		switch (phase) {
		case "red":
			phaseMaterial = red;
			phaseMaterial.SetColor("_EmissionColor", Color.red);
			break;
		case "yellow":
			phaseMaterial = yellow;
			phaseMaterial.SetColor("_EmissionColor", new Color(1, 0.8f, 0)); 
			break;
		case "green":
		// For flashing green, the lamp starts lit here and Update then toggles it.
		case "flashing-green":
			phaseMaterial = green;
			phaseMaterial.SetColor("_EmissionColor", Color.green);
			break;
		}
	}

	// used for blinking phase
	private void Update() {
		if (phase == "flashing-green")
			phaseMaterial.SetColor("_EmissionColor", (Time.time % 1) > 0.5f ? Color.green : Color.black);
	}
}
