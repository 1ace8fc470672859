/*
 * Keeps styled lines between entity pairs as time intervals, loaded from XML or from a binary
 * stream, and on each new time collects the intervals covering it into currentChanges. In the
 * binary stream each record names a pair and a style: a non-zero style opens a new interval for
 * that pair and closes any open one, and style 0 closes it. SaveBin writes the reverse, one start
 * and one end record per interval, sorted by time. A time set before loading finishes is only
 * applied once a different time arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Model {

	public class LineTraceNode : TraceNode {

		private LineChange[] lineChanges;

		public List<LineChange> currentChanges = new List<LineChange>();

		public LineTraceNode() {
			viewType = "LineTraceView";
		}

		[XmlIgnore]
		public override float time {
			set {
				if (_time == value) return;
				_time = value;

				if (!isLoaded) return;

				currentChanges.Clear();				
				foreach (var c in lineChanges) {
					// Both bounds are inclusive, so at a shared boundary the ending and the
					// starting interval are both current.
					if (c.startTime <= _time && _time <= c.endTime) {
						currentChanges.Add(c);			
					}
				}
			}
		}

		protected override void LoadXmlTraces() {
			Debug.Log("[Load XML TimeStamps] " + path);
			using var fs = new FileStream(path, FileMode.Open);
			var xSer = new XmlSerializer(typeof(LineChange[]));
			lineChanges = (LineChange[])xSer.Deserialize(fs);
			fs.Close();
			Debug.Log("[Loading XML Complete]");
			isLoading = false;
			isLoaded = true;
		}
	
		/// <summary>
		/// An interval [2,5] with style 3 becomes (2, style 3) and (5, style 0). An open interval's
		/// end is written at positive infinity; the loader stops at times past the duration, so
		/// that line stays open on reload.
		/// </summary>
		private void SaveBin() {
			Debug.Log("[Saving BIN] " + path.Substring(0, path.Length - 3) + "bin");
			var list = new List<TimeLineChange>();
			foreach (var c in lineChanges) {
				var start = new TimeLineChange();
				start.time = c.startTime;
				start.id1Preffix = c.id1Preffix;
				start.id1 = c.id1;
				start.id2Preffix = c.id2Preffix;
				start.id2 = c.id2;
				start.styleId = c.styleId;
				list.Add(start);
				var end = new TimeLineChange();
				end.time = c.endTime;
				end.id1Preffix = c.id1Preffix;
				end.id1 = c.id1;
				end.id2Preffix = c.id2Preffix;
				end.id2 = c.id2;
				end.styleId = 0;
				list.Add(end);
			}
			// OrderBy is stable, so records sharing a time keep their order from lineChanges.
			list = list.OrderBy(tcc => tcc.time).ToList();
			using var fs = new FileStream(path.Substring(0, path.Length - 3) + "bin", FileMode.Create);
			var bw = new BinaryWriter(fs);
			bw.Write(list.Count);
			foreach (TimeLineChange tcc in list) {
				bw.Write(tcc.time);
				// Prefixes are cut to their first char, matching the one char the loader reads.
				bw.Write(tcc.id1Preffix[0]);
				bw.Write(tcc.id1);
				bw.Write(tcc.id2Preffix[0]);
				bw.Write(tcc.id2);
				bw.Write(tcc.styleId);
			}
			fs.Close();
			Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length - 3) + "bin");
		}

		/// <summary>
		/// Record layout: Int32 count, then per record Single time, Char and Int32 for the first
		/// end, Char and Int32 for the second, and Int32 style. dic holds each pair's open line,
		/// list the closed ones.
		/// </summary>
		protected override void LoadBinTraces() {
			Debug.Log("[Load BIN Traces] " + path);
			var list = new List<LineChange>();
			LineChange c;
			var dic = new Dictionary<string, LineChange>();
			using var fs = new FileStream(path, FileMode.Open);
			var br = new BinaryReader(fs);
			int num = br.ReadInt32();
			var time = 0.0f;
			try {
				for (var i = 0; i < num && _isLoading; i++) {
					time = br.ReadSingle();
					// Records are expected in time order; the first one past the duration ends
					// reading and the rest are ignored.
					if (time > _duration) {
						UnityEngine.Debug.Log("* cutting off *");
						break;
					}
	                var id1Preffix = br.ReadChar().ToString();
	                var id1 = br.ReadInt32();
					var id2Preffix = br.ReadChar().ToString();
	                var id2 = br.ReadInt32();
	                // The key joins both ends, e.g. "A", 12, " ", -1 gives "A12 -1".
	                var fullId = id1Preffix + id1 + id2Preffix + id2;
	                var styleId = br.ReadInt32();
					// Style 0 closes the pair's open line; with none open it is skipped.
					if (styleId == 0) {
						if (dic.ContainsKey(fullId)) {
	                        c = dic[fullId];
							c.endTime = time;
							list.Add(c);
							dic.Remove(fullId);
						}
					}
					else {
						// A new style for an open pair closes the old line at this time and starts
						// a new one at the same time.
						if (dic.ContainsKey(fullId)) {
							c = dic[fullId];
							c.endTime = time;
							list.Add(c);
							dic.Remove(fullId);
						}
						c = new LineChange();
						c.startTime = time;
						c.id1Preffix = id1Preffix;
						c.id1 = id1;
						c.id2Preffix = id2Preffix;
						c.id2 = id2;
	                    c.styleId = styleId;
	                    dic.Add(fullId, c);
					}
				}
			} catch (System.Exception e) {
				UnityEngine.Debug.Log("-catch-");
				UnityEngine.Debug.Log(e.Message);
			} finally {
				// Logs how far into the stream reading got.
				UnityEngine.Debug.Log("-close- " + fs.Position + " / " + fs.Length);
				fs.Close();
			}
			// Lines still open at the cut-off or at the end of the data stay open to the end.
			list.AddRange(dic.Values);
			// On abort lineChanges is discarded and isLoaded is left untouched.
			if (!_isLoading) {
				UnityEngine.Debug.Log("[Loading BIN Aborted] " + path);
				lineChanges = null;
				isLoading = false;
				return;
			}
			lineChanges = list.ToArray();
			Debug.Log("[Loading BIN Complete] " + path);
			isLoading = false;
			isLoaded = true;
		}

	}
}
