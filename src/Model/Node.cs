/*
 * Tree node read from XML with its transform, view types and selection state. Selecting a node
 * selects the children named in selectedChildIds ("all" selects every child), may jump playback to
 * startTime and may set the speed slider, which deselection restores; deselecting clears all
 * children. Exclusive children act as radio options through selectedChild, which keeps one
 * selected at a time. Line styles and icons are looked up by id in the node first, then in its
 * ancestors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine.Events;

public class NodeEvent<T0, T1> : UnityEvent<T0, T1> { }
public class NodeEvent<T0, T1, T2> : UnityEvent<T0, T1, T2> { }

public class NodeEvent<T0> : UnityEvent<T0> { }

namespace Model { 
    public class Node {
    	
    	[XmlAttribute]
        public string id;

    	[XmlAttribute]
		public string idPrefix = "x";

		[XmlAttribute]
		public string label = string.Empty;

    	[XmlAttribute]
        public string viewType = "NodeView";

        [XmlIgnore]
		public Node parent;

    	private Node[] _exclusiveChilds;
    	
		[XmlIgnore]
    	public bool hasExclusiveChilds;    	

    	/**
    	 * do NOT set _childs directly use childs setter 
    	 */
        protected Node[] _childs;

	    protected Node _selectedChild;

	    [XmlIgnore]
        public NodeEvent<Node, Node> selectedChildChange = new NodeEvent<Node, Node>();

	    [XmlIgnore]
	    public NodeEvent<Node, bool> isSelectedChange = new NodeEvent<Node, bool>();

        [XmlIgnore]
		public NodeEvent<Node, Node> childIsSelectedChange = new NodeEvent<Node, Node>();
		
		[XmlIgnore]
		public bool isExclusive;

		[XmlAttribute]
		public bool noView;

	    [XmlAttribute]
		public string childViewType;

		[XmlAttribute("x")]
		public float x;
    	
		[XmlAttribute("y")]
		public float y;

		[XmlAttribute("z")]
		public float z;

		[XmlAttribute("scaleX")]
		public float scaleX = 1;
    	
		[XmlAttribute("scaleY")]
		public float scaleY = 1;

		[XmlAttribute("scaleZ")]
		public float scaleZ = 1;

		[XmlAttribute("rotationX")]
		public float rotationX;
    	
		[XmlAttribute("rotationY")]
		public float rotationY;

		[XmlAttribute("rotationZ")]
		public float rotationZ;

    	[XmlAttribute]
		public bool includeInNavi = true;

    	[XmlAttribute]
		public float startTime = -1;

		[XmlIgnore]
		public float prevSpeed = -1;

    	[XmlAttribute]
		public float speed = 1;

		private System.Collections.Generic.Dictionary<int, LineParams> lineParamsById = new System.Collections.Generic.Dictionary<int, LineParams>();

		[XmlIgnore]
		public LineParams[] _lineParams;
		public LineParams[] lineParams {
			get {
				return _lineParams;
			}
			set {
				_lineParams = value;
				// A null value makes GetLineParams defer wholly to the parent; duplicate ids throw
				// in ToDictionary.
				lineParamsById = value != null ? value.ToDictionary(p => p.id) : null;
			}
		}

		public Icon[] _icons;
		public Icon[] icons {
			get {
				return _icons;
			}
			set {
				_icons = value;
				// Replaced on every assignment; duplicate icon ids throw, and each icon's texture
				// is loaded here.
				iconsById = new Dictionary<int, Icon>();
				if (value != null) {
					foreach (var icon in value) {
						iconsById.Add(icon.id, icon);
						icon.LoadTexture();
					}
				}
			}
		}

		private Dictionary<int, Icon> iconsById = new Dictionary<int, Icon>();

		[XmlAttribute]
		public int camFollowId = -1;

		[XmlAttribute]
	    public string camFollowIdPreffix;

		/// <summary>
		/// Walks up the parents until one defines the id and throws only at the root, so a child
		/// can reuse its use case's styles.
		/// </summary>
		public LineParams GetLineParams(int id) {
			if (lineParamsById == null) {
				if (parent != null) {
					return parent.GetLineParams(id);
				}
	    		throw new MetisException("no line styles defined in useCase");
			}
			if (!lineParamsById.ContainsKey(id)) {
				if (parent != null) {
					return parent.GetLineParams(id);
				}
	    		throw new MetisException("no line style width id: " + id);
			}
			return lineParamsById[id];
		}

		/// <summary>
		/// Same lookup as GetLineParams: a missing id is searched in the parent, and the root
		/// throws.
		/// </summary>
		public Icon GetIcon(int id) {
			if (iconsById == null) {
				if (parent != null) {
					return parent.GetIcon(id);
				}
	    		throw new MetisException("no icons defined in useCase");
			}
			if (!iconsById.ContainsKey(id)) {
				if (parent != null) {
					return parent.GetIcon(id);
				}
	    		throw new MetisException("no icon with id: " + id);
			}
			return iconsById[id];
		}
    	
    	public Node[] exclusiveChilds {
			get {
				return _exclusiveChilds;
			}
			// Marks each child as exclusive and parented; a child arriving with isSelected set
			// becomes selectedChild, so with several the last one wins.
			set {
				_exclusiveChilds = value;
				hasExclusiveChilds = value != null && value.Length > 0;
				foreach (var child in value) {
					child.parent = this;
					child.isExclusive = true;
					// childViewType overrides each child's own viewType.
					if (childViewType != null) {
						child.viewType = childViewType;
					}
					if (child._isSelected) selectedChild = child;
				}
			}
    	}

		[XmlAttribute]
		public bool isDefault;

		[XmlAttribute]
		public bool isDefultsDisabled;

		public virtual Node[] childs {
			get {
				return _childs;
			}
			// Plain children are not marked exclusive, so their selection changes are reported to
			// this node through childIsSelectedChange.
			set {
				_childs = value;
				foreach (var child in value) {
					child.parent = this;
					if (childViewType != null) {
						child.viewType = childViewType;
					}
				}
			}
		}

		[XmlIgnore]
		public virtual Node selectedChild {
		    get {
				return _selectedChild;
		    }
			// The old child is deselected before the new one is selected, and listeners get this
			// node and the new child, which may be null.
			set {
				if (_selectedChild == value) return;
				if (_selectedChild != null) {
				    _selectedChild.isSelected = false;
				}
				_selectedChild = value;
				if (_selectedChild != null) {
				    _selectedChild.isSelected = true;
				}
				selectedChildChange.Invoke(this, value);
			}
		}

		public virtual string selectedChildId {
			get {
				return _selectedChild != null ? _selectedChild.id : null;
			}
			// Only exclusive children are searched; an unknown id leaves the selection unchanged.
			set {
				if (value == null) {
	    			selectedChild = null;
				}
				else {
					foreach (var child in _exclusiveChilds) {
						if (child.id == value) {
		    				selectedChild = child;
		    				break;
						}
					}					
				}
			}
		}

	    protected bool _isSelected;

	    [XmlAttribute]
	    public virtual bool isSelected {
	        get {
	            return _isSelected;
	        }
	        set {
			    // The equality guard makes the counter changes below happen once per real
			    // transition, keeping disableDefaultCount balanced.
			    if (_isSelected == value) return;
			    _isSelected = value;
				if (value) {
				    if (isDefultsDisabled) {
						MainNode.instance.disableDefaultCount++;
				    }
					if (selectedChildIds != null && _childs != null) {
			            foreach (var child in _childs) {
			            	if (_selectedChildIds.IndexOf("all") != -1 || _selectedChildIds.IndexOf(child.id) != -1) {
			            		child.isSelected = true;
			            	}
			            }
			        }
					// -1 means no playback jump.
					if (startTime != -1) {
						MainNode.instance.Play(startTime);
					}
					// prevSpeed remembers the slider value so deselection can put it back.
					if (speed != 1 && MainNodeView.instance.speedSlider.value != speed) {
						prevSpeed = MainNodeView.instance.speedSlider.value;
						MainNodeView.instance.speedSlider.value = speed;
					}
				}
				else {
				    if (isDefultsDisabled) {
						MainNode.instance.disableDefaultCount--;
				    }
					// Clearing selectedChild deselects the exclusive child before the plain
					// children are cleared.
					selectedChild = null;
					if (_childs != null) {
						foreach (var child in _childs) {
					        child.isSelected = false;
						}
					}
					if (prevSpeed != -1 && MainNodeView.instance.speedSlider.value != prevSpeed) {
						MainNodeView.instance.speedSlider.value = prevSpeed;
						prevSpeed = -1;
					}
				}
				// Exclusive children skip this notification.
				if (parent != null && !isExclusive) {
				    parent.childIsSelectedChange.Invoke(parent, this);
				}
				isSelectedChange.Invoke(this, value);
	        }
	    }

		protected List<string> _selectedChildIds;
		[XmlAttribute]
		public string selectedChildIds {
			get {
				return _selectedChildIds != null ? string.Join(",", _selectedChildIds.ToArray()) : null;
			}
			set {
				// Splits on commas only, so "a, b" keeps the space in " b" and that id will not
				// match "b".
				_selectedChildIds = new List<string>(value.Split(new char[] { ',' }));
			}
		}
    }
}
