/*
 * Builds the 3D view for a grid node's selected child, destroying the previous one first. It
 * places either one prefab or a repeatH by repeatV tiling from the node's position, rotation and
 * scale values, then parents it under this view. If the node asks for it, child meshes whose names
 * start with building prefixes are swapped for one of three building prefabs loaded in Start, each
 * turned at random.
 */
using UnityEngine;
using System.IO;
using Model;

/*
 * Gid container view
 */
public class GridContainerView : NodeView {

	public GameObject buildingSq, buildingRt08, buildingRt10;

	// initialization
	protected override void Start() {
		buildingSq = Resources.Load("Prefabs/MadridGridSquare") as GameObject;
		buildingRt08 = Resources.Load("Prefabs/MadridGridRectangle8") as GameObject;
		buildingRt10 = Resources.Load("Prefabs/MadridGridRectangle10") as GameObject;
		// The prefabs must load before base.Start, because base.Start assigns selectedChild, which
		// can already call InstantiateBuildings.
		base.Start();
	}

	// on seleced child change
	protected override Model.Node selectedChild {
		set {
			if (_selectedChild == value)
				return;
			_selectedChild = value;
			if (selectedChildView)
				Destroy(selectedChildView);
			if (value == null)
				return;
			GridNode gridNode = value as GridNode;
			if (gridNode.repeatH > 1 || gridNode.repeatV > 1) {
				selectedChildView = new GameObject(gridNode.id);
				GameObject viewPrototype = Resources.Load("Prefabs" + Path.AltDirectorySeparatorChar + gridNode.viewType) as GameObject;
				int count = gridNode.repeatH * gridNode.repeatV;
				for (int i = 0; i < count; i++) {
					// Integer division gives the row and the remainder gives the column, so Ceil
					// changes nothing. With repeatH 3 and i 4, the tile lands at (hOffset, 0,
					// vOffset).
					Instantiate(viewPrototype, new Vector3(i % gridNode.repeatH * gridNode.hOffset, 0, Mathf.Ceil(i / gridNode.repeatH) * gridNode.vOffset), Quaternion.identity).transform.SetParent(selectedChildView.transform);
				}
			} else {
				selectedChildView = Instantiate(Resources.Load("Prefabs" + Path.AltDirectorySeparatorChar + gridNode.viewType)) as GameObject;
			}
			selectedChildView.name = gridNode.id;
			selectedChildView.transform.localPosition = new Vector3(gridNode.x, gridNode.y, gridNode.z);
			selectedChildView.transform.localRotation = Quaternion.Euler(gridNode.rotationX, gridNode.rotationY, gridNode.rotationZ);
			selectedChildView.transform.localScale = new Vector3(gridNode.scaleX, gridNode.scaleY, gridNode.scaleZ);
			// Passing false keeps the local position, rotation and scale set above relative to
			// this view.
			selectedChildView.transform.SetParent(transform, false);
			if (gridNode.replaceBuildings)
				InstantiateBuildings();
		}
	}

	// replace building in instantiated mesh with the real prefab
	void InstantiateBuildings() {
		MeshRenderer[] meshRenderers = selectedChildView.GetComponentsInChildren<MeshRenderer>();
		string meshRendererName;
		foreach (MeshRenderer meshRenderer in meshRenderers) {
			meshRendererName = meshRenderer.name;
			// Prefix matching sends rt_08 and rt_09 to the 8 prefab, and rt_10, rt_11 and rt_13 to
			// the 10 prefab. Any other mesh is left in place.
			if (meshRendererName.StartsWith("Building-sq")) {
				Replace(meshRenderer, buildingSq);
			} else if (meshRendererName.StartsWith("Building-rt_08") || meshRendererName.StartsWith("Building-rt_09")) {
				Replace(meshRenderer, buildingRt08);
			} else if(meshRendererName.StartsWith("Building-rt_10") || meshRendererName.StartsWith("Building-rt_11") || meshRendererName.StartsWith("Building-rt_13")) {
				Replace(meshRenderer, buildingRt10);
			}
		}
	}

	// replace mesh with prefab 
	void Replace(MeshRenderer removed, UnityEngine.Object prefab) {
		string name = prefab.name;
		// The new building takes the removed mesh's world position plus a lift, but ignores its
		// rotation. SetParent then keeps that world placement.
		Transform replacerTransform = (Instantiate(prefab, removed.transform.position + GetPostion(name), Quaternion.Euler(GetRotation(name))) as GameObject).transform;
		replacerTransform.SetParent(removed.transform.parent);
		Destroy(removed.gameObject);
	}

	// calculate random rotation based on prefab
	Vector3 GetRotation(string name) {
		switch (name) {
		case "MadridGridSquare":
			// Random.Range with ints excludes the upper bound, so this picks 0, 90, 180 or 270
			// degrees.
			return new Vector3(0, Random.Range(0, 4) * 90, 0);
		case "MadridGridRectangle8":
		case "MadridGridRectangle10":
			// There is an even chance of the building facing 0 or 180 degrees.
			return new Vector3(0, Random.value > 0.5f ? 180 : 0, 0);
		default:
			return Vector3.zero;
		}
	}

	// move some prefabs a bit based on prefab
	Vector3 GetPostion(string name) {
		switch (name) {
		case "MadridGridRectangle8":
		case "MadridGridRectangle10":
			return new Vector3(0, 0.1f, 0);
		default:
			return Vector3.zero;
		}
	}
}
