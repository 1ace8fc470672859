/*
 * Plays a repeating light cycle: time is wrapped by the duration (e.g. 130 with duration 60 gives
 * 10) and the first period ending after it supplies the phase.
 */
using System.Xml.Serialization;

namespace Model {
	public class LightsNode : TimeNode {

		public Period[] periods;

		[XmlIgnore]
		public NodeEvent<string> phaseChange = new NodeEvent<string>();
		public string _phase;

		public LightsNode() {
			viewType = "LightsView";
		}

		[XmlIgnore]
		public override float time {
			set { 
				_time = value % _duration;
				foreach (var period in periods) {
					// Expects periods ordered by endTime; if none ends later, the phase keeps its
					// last value.
					if (period.endTime > _time) {
						phase = period.phase;
						return;
					}
				}
			}
		}

		[XmlIgnore]
		public string phase {
			get {
				return _phase;
			}
			set {
				// phaseChange fires only on an actual change.
				if (_phase == value) return;
				_phase = value;
				phaseChange.Invoke(_phase);
			}
		}

	}
}
