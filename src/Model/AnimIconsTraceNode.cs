/*
 * Holds timed icon entries for two trace node kinds and picks the ones active at the current time.
 * AnimIcons2TraceNode reads AnimIcon2 entries from XML or from a binary list of TimeChange
 * records, and on load sorts them and clips each entry where the next one with the same animId
 * starts. AnimIconsTraceNode does the same for AnimIcon entries, whose end comes from start plus
 * duration and whose overlap is keyed by a combined id string. Setting time rebuilds currentTraces
 * and each entry's progress, but until the node is loaded it only stores the time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Model {
    /// <summary>
    /// An icon entry lasting duration after startTime, with a first and an optional second prefix
    /// and id; id2 defaults to -1. endTime, the fullId strings and progress are filled in at run
    /// time and are not serialized.
    /// </summary>
    public class AnimIcon {
        [XmlAttribute]
        public float startTime;
        [XmlIgnore]
        public float endTime;
        [XmlAttribute]
        public float duration = 5;
        [XmlAttribute]
        public string id1Preffix;
        [XmlAttribute]
        public int id1;
        [XmlAttribute]
        public string id2Preffix;
        [XmlAttribute]
        public int id2 = -1;
        [XmlIgnore]
        public string fullId;
        [XmlIgnore]
        public string fullId1;
        [XmlIgnore]
        public string fullId2;
        [XmlAttribute]
        public int iconId;
        [XmlIgnore]
        public float progress;
    }

    /// <summary>
    /// An icon entry for one animId. endTime defaults to positive infinity, which marks it
    /// open-ended, and xEnd and yEnd default to NaN, which marks no end position. duration,
    /// progress and isAnim are not read from XML; they are worked out in CorrectOverlaping.
    /// </summary>
    public class AnimIcon2 {
        [XmlAttribute]
        public int animId;
        [XmlAttribute]
        public int iconId;
        [XmlAttribute]
        public float startTime;
        [XmlAttribute]
        public float endTime = float.PositiveInfinity;
        [XmlIgnore]
        public float duration;
        [XmlIgnore]
        public float progress;
        [XmlAttribute]
        public string id1Preffix;
        [XmlAttribute]
        public int id1;
        [XmlAttribute]
        public string id2Preffix;
        [XmlAttribute]
        public int id2 = -1;
        [XmlAttribute]
        public float xStart;
        [XmlAttribute]
        public float xEnd = float.NaN;
        [XmlAttribute]
        public float yStart;
        [XmlAttribute]
        public float yEnd = float.NaN;
        [XmlIgnore]
        public bool isAnim;
    }

    public class AnimIcons2TraceNode : TraceNode {
        public AnimIcon2[] traces;
        /// <summary>
        /// Entries active at the last time set; rebuilt from traces on each change of time once
        /// loaded.
        /// </summary>
        public List<AnimIcon2> currentTraces = new List<AnimIcon2>();

        public AnimIcons2TraceNode() {
            viewType = "AnimIcons2TraceView";
        }

        [XmlIgnore]
        public override float time {
            // An entry is active when startTime <= time <= endTime, so at a clipped boundary both
            // the ending and the starting entry are listed. progress runs from 0 at startTime to 1
            // at endTime; e.g. start 2, end 6, time 3 gives (3 - 2) / 4 = 0.25. Open-ended
            // animated entries have infinite duration, so their progress stays 0.
            set {
                if (_time == value)
                    return;
                _time = value;
                if (!isLoaded)
                    return;
                currentTraces.Clear();
                foreach (var trace in traces) {
                    if (trace.startTime <= _time && _time <= trace.endTime) {
                        if (trace.isAnim)
                            trace.progress = (value - trace.startTime) / trace.duration;
                        currentTraces.Add(trace);
                    }
                }
            }
        }

        [XmlIgnore]
        public override bool isLoaded {
            // The correction runs before the base setter, so traces are sorted and clipped by the
            // time the node reports itself loaded. It also runs when the flag turns false; with
            // traces null it returns at once.
            set {
                if (_isLoaded == value)
                    return;
                CorrectOverlaping();
                base.isLoaded = value;
            }
        }

        private void CorrectOverlaping() {
            if (traces == null)
                return;

            // Sorting first is needed for the clipping below, because each entry is compared only
            // with the latest earlier entry of the same animId held in dict.
            traces = traces.OrderBy(c => c.startTime).ToArray();
            var dict = new Dictionary<int, AnimIcon2>();
            foreach (var trace in traces) {
                // An entry animates when it has a second target or an x or y end that differs from
                // its start; only then are duration and progress used. Open-ended entries get an
                // infinite duration here.
                if (trace.id2 != -1 || (!float.IsNaN(trace.xEnd) && trace.xStart != trace.xEnd) ||
                    (!float.IsNaN(trace.yEnd) && trace.yStart != trace.yEnd)) {
                    trace.isAnim = true;
                    trace.duration = trace.endTime - trace.startTime;
                }
                if (dict.ContainsKey(trace.animId)) {
                    var prev = dict[trace.animId];
                    // E.g. for animId 3 with entries 0..10 and 4..infinity, the first is cut to
                    // end at 4, and its duration becomes 4 if it animates.
                    if (prev.endTime > trace.startTime) {
                        prev.endTime = trace.startTime;
                        if (prev.isAnim)
                            prev.duration = prev.endTime - prev.startTime;
                    }
                }
                dict[trace.animId] = trace;
            }
        }


        /// <summary>
        /// traces must be assigned before isLoaded is set, since the isLoaded setter sorts and
        /// clips them. Unlike the binary loader, this read does not check _isLoading, and a missing
        /// file throws from FileMode.Open.
        /// </summary>
        protected override void LoadXmlTraces() {
            Debug.Log("[Load XML TimeStamps] " + path);
            using var fs = new FileStream(path, FileMode.Open);
            var serializer = new XmlSerializer(typeof(AnimIcon2[]));
            traces = (AnimIcon2[])serializer.Deserialize(fs);
            fs.Close();
            Debug.Log("[Loading XML Complete] " + path);
            isLoading = false;
            isLoaded = true;
        }

        /// <summary>
        /// Turns each entry into time-stamped change records for the .bin file whose path replaces
        /// the last three characters of path. An entry gives a start record and, when its end is
        /// finite, an end record carrying the target and end position followed by an iconId 0
        /// record at the same time.
        /// </summary>
        private void SaveBin() {
            Debug.Log("[Saving BIN] " + path.Substring(0, path.Length - 3) + "bin");

            var dictlast = new Dictionary<int, TimeChange>();
            var list = new List<TimeChange>();
            foreach (var trace in traces) {
                // A start record is skipped when it equals the previous record for this animId.
                if (!dictlast.ContainsKey(trace.animId) || dictlast[trace.animId].IsDifferent(trace)) {
                    var change = new TimeChange();
                    change.time = trace.startTime;
                    change.animId = trace.animId;
                    change.iconId = trace.iconId;
                    // Only the first prefix character is stored, so a null or empty id1Preffix
                    // throws here.
                    change.idPreffix = trace.id1Preffix[0];
                    change.id = trace.id1;
                    change.x = trace.xStart;
                    change.y = trace.yStart;
                    dictlast[trace.animId] = change;
                    list.Add(change);
                }
                if (!float.IsPositiveInfinity(trace.endTime)) {
                    var change = new TimeChange();
                    change.time = trace.endTime;
                    change.animId = trace.animId;
                    change.iconId = trace.iconId;
                    if (trace.id2 != -1) {
                        change.idPreffix = trace.id2Preffix[0];
                        change.id = trace.id2;
                    } else {
                        change.idPreffix = trace.id1Preffix[0];
                        change.id = trace.id1;
                    }
                    // With no end position, the end record repeats the start position.
                    change.x = !float.IsNaN(trace.xEnd) ? trace.xEnd : trace.xStart;
                    change.y = !float.IsNaN(trace.yEnd) ? trace.yEnd : trace.yStart;
                    list.Add(change);

                    // The record above gives the target and starts an entry there, which a record
                    // with iconId 0 at the same time ends.
                    change = new TimeChange { time = trace.endTime, animId = trace.animId, idPreffix = change.idPreffix, id = change.id, x = change.x, y = change.y };
                    dictlast[trace.animId] = change;
                    list.Add(change);
                }
            }

            // OrderBy is a stable sort, so records that share a time keep their insertion order;
            // the reader depends on an end record coming before the iconId 0 record written after
            // it.
            list = list.OrderBy(c => c.time).ToList();



            using var fs = new FileStream(path.Substring(0, path.Length - 3) + "bin", FileMode.Create);
            var bw = new BinaryWriter(fs);
            // Layout: record count, then for each record float time, int animId, int iconId, char
            // prefix, int id, float x, float y; LoadBinTraces reads fields in the same order.
            bw.Write(list.Count);
            foreach (var change in list) {
                bw.Write(change.time);
                bw.Write(change.animId);
                bw.Write(change.iconId);
                bw.Write(change.idPreffix);
                bw.Write(change.id);
                bw.Write(change.x);
                bw.Write(change.y);
            }
            fs.Close();
            Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length - 3) + "bin");
        }
        
        /// <summary>
        /// Rebuilds entries from change records, keeping at most one open entry per animId in
        /// animTracesDict. A record for an animId with an open entry closes it at the record's
        /// time; with a non-zero iconId it also gives that entry's end target or position and then
        /// opens a new entry, while iconId 0 only closes. A record with no open entry always opens
        /// one.
        /// </summary>
        protected override void LoadBinTraces() {
            Debug.Log("[Load BIN TimeStamps] " + path);
            using var fs = new FileStream(path, FileMode.Open);
            var br = new BinaryReader(fs);
            var count = br.ReadInt32();
            // Placeholder only; replaced by the collected entries once all records are read.
            traces = new AnimIcon2[count];
            var animTraces = new List<AnimIcon2>();
            var animTracesDict = new Dictionary<int, AnimIcon2>();


            // _isLoading can be cleared while reading; the loop then stops and the node is left
            // unloaded with traces set to null.
            for (var i = 0; i < count && _isLoading; i++) {
                AnimIcon2 trace;
                var time = br.ReadSingle();
                var id = br.ReadInt32();
                var iconId = br.ReadInt32();
                var idPreffix = br.ReadChar().ToString();
                var numId = br.ReadInt32();
                var x = br.ReadSingle();
                var y = br.ReadSingle();

                if (animTracesDict.ContainsKey(id)) {
                    trace = animTracesDict[id];
                    trace.endTime = time;
                    animTracesDict.Remove(id);
                    animTraces.Add(trace);
                    if (iconId != 0) {
                        // A different prefix or id gives the closed entry a second target and end
                        // position; the same target with a new x or y sets only the end position.
                        // Otherwise xEnd and yEnd stay NaN and the entry does not animate.
                        if (trace.id1Preffix != idPreffix || trace.id1 != numId) {
                            trace.id2Preffix = idPreffix;
                            trace.id2 = numId;
                            trace.xEnd = x;
                            trace.yEnd = y;
                        } else if (trace.xStart != x || trace.yStart != y) {
                            trace.xEnd = x;
                            trace.yEnd = y;
                        }
                    } else
                        continue;
                }
                trace = new AnimIcon2();
                trace.startTime = time;
                trace.animId = id;
                trace.iconId = iconId;
                trace.id1Preffix = idPreffix;
                trace.id1 = numId;
                trace.xStart = x;
                trace.yStart = y;
                animTracesDict.Add(id, trace);
            }
            fs.Close();
            if (!_isLoading) {
                Debug.Log("[Loading BIN Aborted] " + path);
                traces = null;
                isLoading = false;
                return;
            }

            // Entries never closed are appended after the closed ones and keep an infinite
            // endTime, so the array is unsorted until CorrectOverlaping sorts it when isLoaded is
            // set.
            foreach (var trace in animTracesDict.Values) {
                animTraces.Add(trace);
            }

            traces = animTraces.ToArray();

            Debug.Log("[Loading BIN Complete] " + path);
            isLoading = false;
            isLoaded = true;
        }
    }

    /// <summary>
    /// One record of the binary format: time, animId, iconId, a one-character id prefix, id and
    /// position. Records written with iconId 0 only end an entry.
    /// </summary>
    public class TimeChange {
        public float time;
        public int animId;
        public int iconId;
        public char idPreffix;
        public int id;
        public float x;
        public float y;

        /// <summary>
        /// Compares the record with an entry's start fields; id1Preffix must hold at least one
        /// character.
        /// </summary>
        public bool IsDifferent(AnimIcon2 animIcon) {
            return animIcon.startTime != time || animIcon.iconId != iconId 
                || animIcon.id1Preffix[0] != idPreffix || animIcon.id1 != id
                    || animIcon.xStart != x || animIcon.yStart != y;
        }
    }

    public class AnimIconsTraceNode : TraceNode {
        public AnimIcon[] traces;
        public List<AnimIcon> currentTraces = new List<AnimIcon>();

        public AnimIconsTraceNode() {
            viewType = "AnimIconsTraceView";
        }

        [XmlIgnore]
        public override float time {
            // Unlike AnimIcons2TraceNode, every active entry gets a progress of (time - startTime)
            // / duration; e.g. start 10, duration 5, time 12 gives 0.4.
            set {
                if (_time == value)
                    return;
                _time = value;
                if (!isLoaded)
                    return;
                currentTraces.Clear();
                foreach (var trace in traces) {
                    if (trace.startTime <= _time && _time <= trace.endTime) {
                        trace.progress = (value - trace.startTime) / trace.duration;
                        currentTraces.Add(trace);
                    }
                }
            }
        }

        [XmlIgnore]
        public override bool isLoaded {
            set {
                if (_isLoaded == value)
                    return;
                // endTime stays 0 until CorrectOverlaping computes it, so it must run before the
                // node counts as loaded.
                CorrectOverlaping();
                base.isLoaded = value;
            }
        }

        protected override void LoadXmlTraces() {
            Debug.Log("[Load XML TimeStamps] " + path);
            using var fs = new FileStream(path, FileMode.Open);
            var serializer = new XmlSerializer(typeof (AnimIcon[]));
            traces = (AnimIcon[]) serializer.Deserialize(fs);
            fs.Close();
            Debug.Log("[Loading XML Complete] " + path);

            // Sorting happens here and not in CorrectOverlaping, so a binary load keeps the file's
            // order; SaveBin writes traces in their current order.
            traces = traces.OrderBy(c => c.startTime).ToArray();
            isLoading = false;
            isLoaded = true;
        }

        /// <summary>
        /// Builds fullId from both prefixes and ids, e.g. prefix A, id1 1, no id2 prefix and id2 -1
        /// give A1 and -1, so fullId A1-1. Each end is startTime + duration, and an entry is cut
        /// short when the entry directly after it in the array has the same fullId and starts
        /// before that end.
        /// </summary>
        private void CorrectOverlaping() {
            if (traces == null)
                return;
            AnimIcon lastTrace = null;
            foreach (var trace in traces) {
                trace.fullId1 = trace.id1Preffix + trace.id1;
                trace.fullId2 = trace.id2Preffix + trace.id2;
                trace.fullId = trace.fullId1 + trace.fullId2;
                trace.endTime = trace.startTime + trace.duration;
                if (lastTrace != null && lastTrace.fullId == trace.fullId && trace.startTime < lastTrace.endTime)
                    lastTrace.endTime = trace.startTime;
                lastTrace = trace;
            }
        }

        /// <summary>
        /// Record layout mirrors SaveBin: float startTime, float duration, char id1 prefix, int
        /// id1, char id2 prefix, int id2, int iconId. A stored space prefix comes back as a
        /// one-space string, not null. Clearing _isLoading stops the read and leaves traces null.
        /// </summary>
        protected override void LoadBinTraces() {
            Debug.Log("[Load BIN TimeStamps] " + path);
            using var fs = new FileStream(path, FileMode.Open);
            var br = new BinaryReader(fs);
            var count = br.ReadInt32();
            traces = new AnimIcon[count];
            for (var i = 0; i < count && _isLoading; i++) {
                var trace = traces[i] = new AnimIcon();
                trace.startTime = br.ReadSingle();
                trace.duration = br.ReadSingle();
                trace.id1Preffix = br.ReadChar().ToString();
                trace.id1 = br.ReadInt32();
                trace.id2Preffix = br.ReadChar().ToString();
                trace.id2 = br.ReadInt32();
                trace.iconId = br.ReadInt32();
            }
            fs.Close();
            if (!_isLoading) {
                Debug.Log("[Loading BIN Aborted] " + path);
                traces = null;
                isLoading = false;
                return;
            }
            Debug.Log("[Loading BIN Complete] " + path);
            isLoading = false;
            isLoaded = true;
        }

        /// <summary>
        /// Writes traces as fixed-size records to the .bin path beside the source, overwriting any
        /// existing file.
        /// </summary>
        private void SaveBin() {
            Debug.Log("[Saving BIN] " + path.Substring(0, path.Length - 3) + "bin");
            using var fs = new FileStream(path.Substring(0, path.Length - 3) + "bin", FileMode.Create);
            var bw = new BinaryWriter(fs);
            bw.Write(traces.Length);
            foreach (var trace in traces) {
                bw.Write(trace.startTime);
                bw.Write(trace.duration);
                // Prefixes must be non-empty; only the first character is kept. With no target, a
                // space stands for the missing id2 prefix.
                bw.Write(trace.id1Preffix[0]);
                bw.Write(trace.id1);
                bw.Write(trace.id2Preffix != null ? trace.id2Preffix[0] : ' ');
                bw.Write(trace.id2);
                bw.Write(trace.iconId);
            }
            fs.Close();
            Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length - 3) + "bin");
        }
    }

    /// <summary>
    /// A span from startTime to endTime for one prefix and id; values has no XmlAttribute, so it is
    /// written as a child element.
    /// </summary>
    public class BarsChange {
        [XmlAttribute]
        public float startTime;
        [XmlAttribute]
        public float endTime;
        [XmlAttribute]
        public string idPreffix;
        [XmlAttribute]
        public int id;
        [XmlIgnore]
        public string fullId;
        public float[] values;
    }
}
