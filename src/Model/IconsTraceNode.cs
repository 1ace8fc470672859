/*
 * Keeps per-entity icon sets as time intervals, loaded either from XML or from a binary stream of
 * timed ADD, REMOVE and CLEAR events, and on each new time collects the intervals covering it into
 * currentChanges. The binary loader replays events per entity into intervals; SaveBin goes the
 * other way, diffing consecutive intervals of one entity into events. Both loaders fill changes
 * before setting isLoaded, whose setter fills fullId and trims overlaps first. A time set before
 * loading finishes is stored but only applied once a different time value arrives.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Model {

	public class IconsTraceNode : TraceNode {

		/// <summary>
		/// Operation codes stored as one char per binary event; CLEAR ends an entity's open
		/// interval and is written without an icon id.
		/// </summary>
		public const char ADD = '+';
		public const char REMOVE = '-';
		public const char CLEAR = 'x';

		[XmlAttribute]
		public float gap = 10;

		[XmlAttribute]
		public float hOffset;

		[XmlAttribute]
		public float vOffset;

		/// <summary>
		/// All loaded intervals; set to null when a binary load is aborted.
		/// </summary>
		public IconsChange[] changes;

		public List<IconsChange> currentChanges = new List<IconsChange>();

		public IconsTraceNode() {
			viewType = "IconsTraceView";
		}

		[XmlIgnore]
		public override float time {
			set {
				if (_time == value) return;
				_time = value;

				// Until loaded only the value is kept; currentChanges stays as it was.
				if (!isLoaded) return;
				
				currentChanges.Clear();				
				foreach (var c in changes) {
					// Both bounds are inclusive, so at time 5 an interval [0,5] and the next one
					// [5,inf] of the same entity are both current.
					if (c.startTime <= _time && _time <= c.endTime) {
						currentChanges.Add(c);			
					}
				}
			}
		}

		[XmlIgnore]
		public override bool isLoaded {
			set {
				if (_isLoaded == value) return;
				// Runs on every change of the flag, unloading included, and before the base
				// setter, so fullId and trimmed end times are in place when loading is reported.
				CorrectOverlaping();
				base.isLoaded = value;
			}
		}
		
		/// <summary>
		/// Each interval is compared only with the one just before it in array order; when both
		/// belong to the same entity and they overlap, the earlier one ends where the later starts,
		/// e.g. A1 [0,inf] then A1 [3,inf] gives A1 [0,3].
		/// </summary>
		private void CorrectOverlaping() {
			if (changes == null) return;
			IconsChange prev = null;
			foreach (var c in changes) {
				// fullId is filled only here, and SaveBin keys its bookkeeping on it.
				c.fullId = c.id1Preffix + c.id1.ToString();
				if (prev != null && prev.fullId == c.fullId && c.startTime < prev.endTime) {
					prev.endTime = c.startTime;
				}
				prev = c;
			}
		}

		protected override void LoadXmlTraces() {
			Debug.Log("[Load XML TimeStamps] " + path);
			using var fs = new FileStream(path, FileMode.Open);
			var xSer = new XmlSerializer(typeof(IconsChange[]));
			changes = (IconsChange[])xSer.Deserialize(fs);
			fs.Close();
			Debug.Log("[Loading XML Complete]");
			// Sorted by start so overlap trimming compares neighbours in time order.
			changes = changes.OrderBy(c => c.startTime).ToArray();
			isLoading = false;
			isLoaded = true;
		}

		/// <summary>
		/// Record layout: Int32 count, then per record Single time, Char prefix, Int32 id, Char
		/// operation and an Int32 icon id unless the operation is CLEAR. dic holds each entity's
		/// open interval, list the closed ones.
		/// </summary>
		protected override void LoadBinTraces() {
			Debug.Log("[Load BIN] " + path);
			using var fs = new FileStream(path, FileMode.Open);
			var br = new BinaryReader(fs);
			var dic = new Dictionary<string, IconsChange>();
			var list = new List<IconsChange>();
			int num = br.ReadInt32();
			// Clearing _isLoading stops the loop early; the abort is handled after the stream is
			// closed.
			for (int i = 0; i < num && _isLoading; i++) {
				float time = br.ReadSingle();
				char ch = br.ReadChar();
				string preffix = ch.ToString();
				if (preffix == string.Empty) {
					throw new MetisException("No idPrefix!");
				}
				int id = br.ReadInt32();
				char operation = br.ReadChar();
				string fullId = preffix + id.ToString();
				// A CLEAR for an entity with no open interval is skipped.
				if (operation == CLEAR) {
					if (dic.ContainsKey(fullId)) {
						var iconChange = dic[fullId];
						iconChange.endTime = time;
						list.Add(iconChange);
						dic.Remove(fullId);
					}
				}
				else {
					int iconId = br.ReadInt32();
					IconsChange ic;
					if (dic.ContainsKey(fullId)) {
						ic = dic[fullId];

						// Events sharing a time stamp edit one interval. A new time closes the
						// open interval there and continues with a copy: ADD 4 and ADD 7 at t=0,
						// then REMOVE 4 at t=2, give [0,2] with {4,7} and [2,inf] with {7}.
						if (ic.startTime != time) {
							ic.endTime = time;
							list.Add(ic);
							ic = ic.Clone();
							dic[fullId] = ic;
							ic.startTime = time;
						}
					}
					else {
						ic = new IconsChange();
						dic[fullId] = ic;
						ic.startTime = time;
						ic.id1Preffix = preffix;
						ic.id1 = id;
					}
					// Any other operation char still opens or splits an interval but leaves its
					// icons unchanged.
					switch (operation) {
					case ADD:
						// Adding an icon already present, or removing one that is absent, changes
						// nothing.
						if (!ic.iconIds.Contains(iconId)) {
							ic.iconIds.Add(iconId);
						}
						break;
					case REMOVE:
						if (ic.iconIds.Contains(iconId)) {
							ic.iconIds.Remove(iconId);
						}
						break;
					}
				}
			}
			// Still-open intervals go last with an infinite end, so the array is ordered by
			// closing time rather than by start.
			foreach (var iconsChange in dic.Values) {
				list.Add(iconsChange);
			}
			fs.Close();
			// On abort changes is discarded and isLoaded is left untouched.
			if (!_isLoading) {
				Debug.Log("[Loading BIN Aborted] " + path);
				changes = null;
				isLoading = false;
				return;
			}
			changes = list.ToArray();
			Debug.Log("[Loading BIN Complete] " + path);
			isLoading = false;
			isLoaded = true;
		}

		/// <summary>
		/// Writes beside the source, replacing its last three characters with "bin", e.g. trace.xml
		/// becomes trace.bin. changes is walked in array order while dic remembers each entity's
		/// previous interval, so per-entity events come out in time order when changes is sorted by
		/// start, as the XML loader does.
		/// </summary>
		private void SaveBin() {
			Debug.Log("[Saving BIN] " + path.Substring(0, path.Length - 3) + "bin");
			var list = new List<TimeIconChange>();
			var dic = new Dictionary<string, IconsChange>();
			foreach (var change in changes) {
				IconsChange prevChange;
				if (dic.ContainsKey(change.fullId)) {
					prevChange = dic[change.fullId];
					// A gap between intervals is written as a CLEAR, and the next change then
					// re-adds all its icons. Otherwise only the icon differences are written.
					if (prevChange.endTime < change.startTime) {
						list.Add(TimeIconChange.GetByIconChange(prevChange, prevChange.endTime, CLEAR));
						foreach (var iconId in change.iconIds) {
							list.Add(TimeIconChange.GetByIconChange(change, change.startTime, ADD, iconId));
						}
					}
					else {
						// Touching or overlapping intervals become a diff: previous {4,7} and next
						// {7,9} write REMOVE 4 and ADD 9 at the next start.
						var idsToCheck = change.iconIds.ToList();
						foreach (var iconId in prevChange.iconIds) {
							if (idsToCheck.Contains(iconId)) {
								idsToCheck.Remove(iconId);
							}
							else {
								list.Add(TimeIconChange.GetByIconChange(change, change.startTime, REMOVE, iconId));
							}
						}
						foreach (var iconId in idsToCheck) {
							list.Add(TimeIconChange.GetByIconChange(change, change.startTime, ADD, iconId));
						}
					}
				}
				else {
					// An entity's first interval writes one ADD per icon at its start.
					foreach (var iconId in change.iconIds) {
						list.Add(TimeIconChange.GetByIconChange(change, change.startTime, ADD, iconId));
					}
				}
				dic[change.fullId] = change;
			}
			foreach (IconsChange iconsChange in dic.Values) {
				// Intervals open to the end get no CLEAR, so they reload with an infinite end.
				if (iconsChange.endTime == float.PositiveInfinity) continue;
				list.Add(TimeIconChange.GetByIconChange(iconsChange, iconsChange.endTime, CLEAR));
			}
			using var fs = new FileStream(path.Substring(0, path.Length - 3) + "bin", FileMode.Create);
			var bw = new BinaryWriter(fs);
			bw.Write(list.Count);
			foreach (var timeStamp in list) {
				bw.Write(timeStamp.time);
				// Only the prefix's first char is written, matching the one char the loader reads
				// back.
				bw.Write(timeStamp.idPreffix[0]);
				bw.Write(timeStamp.id);
				bw.Write(timeStamp.operation);
				// CLEAR records omit the icon id, matching the reader.
				if (timeStamp.operation != CLEAR) {
					bw.Write(timeStamp.iconId);
				}
			}
			fs.Close();
			Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length - 3) + "bin");
		}
	}
}
