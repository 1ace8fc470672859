using UnityEngine;
using Model;

/*
 * Parent class for all views
 */
public class NodeView : MonoBehaviour { 
	protected Model.Node _node;
	protected GameObject selectedChildView;
	protected Model.Node _selectedChild;

	// model node
	public virtual Model.Node node {
		get { return _node; }
		set {
			if (_node != null) {
				_node.selectedChildChange.RemoveListener(OnSelectedChildChange);
				_node.childIsSelectedChange.RemoveListener(OnChildIsSelectedChange);
			}
			_node = value;
			if (_node != null) {
				_node.selectedChildChange.AddListener(OnSelectedChildChange);
				_node.childIsSelectedChange.AddListener(OnChildIsSelectedChange);
			}
		}
	}

	// model node selected child
	protected virtual Model.Node selectedChild {
		set {
			if (_selectedChild == value)
				return;
			// Nodes marked noView never have a view, so nothing is added or removed for them.
			if (_selectedChild != null && !_selectedChild.noView)
				RemoveChildView(_selectedChild);
			_selectedChild = value;
			if (value != null && !value.noView)
				AddChildView(value, transform);
		}
	}

	// initialization
	protected virtual void Start() {
		// _node must already be set before Start runs, and childs may be null.
		if (_node.childs != null) {
			AddChildViews(_node.childs);
		}
		selectedChild = _node.selectedChild;
	}

	// when model selected child changed
	protected virtual void OnSelectedChildChange(Model.Node parent, Model.Node selectedChild) {
		this.selectedChild = selectedChild;
	}

	// when any of child changed
	protected virtual void OnChildIsSelectedChange(Model.Node parent, Model.Node child) {
		if (child.isSelected) {
			if (!child.noView)
				AddChildView(child, transform);
		} else {
			if (!child.noView)
				RemoveChildView(child);
		}
	}

	// called when trying to initialize all childs of this node
	protected void AddChildViews(Model.Node[] childs) {
		foreach (Model.Node child in childs) {
			if (child.isSelected && !child.noView)
				AddChildView(child, transform);
		}
	}

	// adds the view of a child
	protected virtual GameObject AddChildView(Model.Node child, Transform container) {	
		if (child.camFollowId != -1)
			CamZoomInChild(child); // follow the child's agent with the camera
		return InstantiateUtil.AddNodeView(child, container); // return the created view
	}

	// removes the view of a child
	protected virtual void RemoveChildView(Model.Node child) {
		if (child.camFollowId != -1)
			CamZoomOutChild(child); // if child should be tracked, stop tracking it
		InstantiateUtil.RemoveViewById(_node.idPrefix, child.id); // remove this from view
	}

	// follow child
	protected void CamZoomInChild(Model.Node child) {
		// FindSelectable has to return an object here, or GetComponent throws. selectedUnit is
		// then set to this child's agent.
		MainNodeView.instance.selectedUnit = InstantiateUtil.FindSelectable(child.camFollowIdPreffix, child.camFollowId.ToString()).GetComponent<CarCollider>();
	}

	// stop following child
	protected void CamZoomOutChild(Model.Node child) {
		// The name comparison assumes the agent object is named prefix, then "-", then id.
		if (MainNodeView.instance.selectedUnit != null && MainNodeView.instance.selectedUnit.name == (child.camFollowIdPreffix + "-" + child.camFollowId)) {
			MainNodeView.instance.selectedUnit = null;
		}
	}
}
