/*
 * Root node and global clock: every constructor publishes itself in the static instance, which
 * other nodes use to reach it. Setting time pushes the value to each registered time object.
 * Traces are counted while queued, and isLoading stays true until the queue is emptied through
 * RemoveTrace. Children flagged as defaults are deselected while disableDefaultCount is positive
 * and restored by selectedChildIds when it drops back to zero.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Model {
    public class MainNode : Node, ITimeObject {

    	protected bool _isPlaying;
    	private bool _isLoading;

    	/// <summary>
    	/// Overwritten by each constructor, so the last MainNode created is the one used.
    	/// </summary>
    	public static MainNode instance;

		[XmlIgnore]
        public NodeEvent<bool> isPlayingChange = new NodeEvent<bool>();

		[XmlIgnore]
        public NodeEvent<bool> isLoadingChange = new NodeEvent<bool>();

	    private float _time;
	    private float _duartion;
	    private List<ITimeObject> timeObjects = new List<ITimeObject>();
	    private List<ITrace> tracesToLoad = new List<ITrace>();
		private int numTracesToLoad;
		private Node gridContainerNode;
		private List<Node> defaults = new List<Node>();

	    private int _disableDefaultCount;

	    public MainNode() {
			instance = this;
	    }

		public bool isPlaying {
			get {
				return _isPlaying;
			}
			set {
				if (_isPlaying == value) return;
				_isPlaying = value;
				isPlayingChange.Invoke(value);
			}
		}

		public bool isLoading {
			get {
				return _isLoading;
			}
			set {
				if (_isLoading == value) return;
				_isLoading = value;
				isLoadingChange.Invoke(value);
			}
		}

		public float time { 
			set {
				_time = value;
				foreach (var timeObject in timeObjects) {
					timeObject.time = value;
				}
			}
		}
		
		[XmlAttribute]
	    public float duration {
	    	get {
	    		return _duartion;
	    	}
	    	set {
	    		_duartion = value;
	    	}
	    }

		public void AddTrace(ITrace trace) {
			// Loaded or already queued traces are skipped, so numTracesToLoad matches the queue
			// length.
			if (trace.isLoaded || tracesToLoad.Contains(trace)) return;
			tracesToLoad.Add(trace);
			isLoading = true;
			numTracesToLoad++;
			// Load is started only if the trace is not already loading.
			if (!trace.isLoading) {
				trace.Load();
			}
		}

	    public void RemoveTrace(ITrace trace) {
			// Only a trace still loading is unloaded; a loaded one just leaves the queue.
			if (trace.isLoading) {
				trace.Unload();
			}
	        if (tracesToLoad.Contains(trace)) {
	    		tracesToLoad.Remove(trace);
				// isLoading turns false when the last queued trace leaves.
				if (--numTracesToLoad == 0) {
					isLoading = false;
				}
	    	}
	    }

	    public void AddTimeObject(ITimeObject timeObject) {
	    	timeObjects.Add(timeObject);
	    }

	    public void RemoveTimeObject(ITimeObject timeObject) {
	    	timeObjects.Remove(timeObject);
	    }

	    public void Play() {
	    	// Stores the clock time at which playback would have begun at the current position:
	    	// Unity time 100 with _time 30 gives 70.
	    	startTime = UnityEngine.Time.time - _time;
	    	isPlaying = true;
	    }

	    public void Pause() {
	        isPlaying = false;
	    }

	    public void Play(float time) {
	    	// Sets the position without pushing it to the time objects.
	    	_time = time;
	    	Play();
	    }
	    
	    public void RemoveLoadedTraces() {
     		// Iterates a copy because RemoveTrace edits the queue.
     		var tmp = new List<ITrace>(tracesToLoad);
			foreach (var trace in tmp) {
				if (trace.isLoaded) {
					RemoveTrace(trace);
				}
			}
	    }

		public override Node[] childs {
			get {
				return base.childs;
			}
			set {
				base.childs = value;
				// Each assignment scans the children: the "grid-container" child is kept for grid
				// selection, and other children flagged as default are collected.
				foreach (var child in _childs) {
					if (child.id == "grid-container") {
						gridContainerNode = child;
					}
					else if (child.isDefault) {
						defaults.Add(child);
					}
				}
			}
		}

		public override Node selectedChild {
			set {
				if (_selectedChild == value) return;
				base.selectedChild = value;
				if (gridContainerNode != null) {
					if (value != null) {
						// The selected child is expected to be a UseCaseNode; its gridId picks the
						// grid, and clearing the selection falls back to the first grid.
						gridContainerNode.selectedChildId = (value as UseCaseNode).gridId;
					}
					else {
						gridContainerNode.selectedChild = gridContainerNode.exclusiveChilds[0];
					}
				}
			}
		}

		public int disableDefaultCount {
			get {
				return _disableDefaultCount;
			}
			// Raised and lowered by Node.isSelected for nodes with isDefultsDisabled; with two
			// such nodes selected it is 2, and defaults return only when both are deselected.
			set {
				if (_disableDefaultCount == value) return;
				_disableDefaultCount = value;
				foreach (Node child in defaults) {
					if (value > 0) {
						if (child.isSelected) {
							child.isSelected = false;
						}
					}
					else {
						// Operator precedence: this reads as (not selected and "all") or id
						// listed, so a listed child is reselected even when already selected. With
						// no list, nothing is restored.
						if (_selectedChildIds != null && (!child.isSelected && _selectedChildIds.IndexOf("all") != -1 || _selectedChildIds.IndexOf(child.id) != -1)) {
							child.isSelected = true;
						}
					}
				}
			}
		}

    }

}
