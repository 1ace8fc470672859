/*
 * Holds a bar trace: per-id sets of values that hold over time spans, loaded from XML or from a
 * binary stream of timestamped records, and exposes the spans that cover the current time. The
 * hexColors setter fills colors and numValues, and the binary loader uses numValues as the number
 * of floats in each record, so it must be set before a binary load. Each loader ends by setting
 * isLoaded, whose setter first trims overlaps between neighbouring spans of one id. From then on
 * the time setter rebuilds currentChanges on each change of time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
 
namespace Model {
public class BarsTraceNode : TraceNode {
  [XmlAttribute]
  public float hOffset;

  [XmlAttribute]
  public float vOffset;

  [XmlAttribute]
  public float width;

  [XmlAttribute]
  public float height;

  [XmlAttribute]
  public float maxValue;

  /// <summary>
  /// Count of values per bar entry; only the hexColors setter sets it, and LoadBinTraces uses it as
  /// the record width.
  /// </summary>
  public int numValues;

  public Color32[] colors;

  public BarsChange[] changes;

  /// <summary>
  /// Rebuilt by the time setter; holds every span whose inclusive range contains the current time.
  /// </summary>
  public List<BarsChange> currentChanges = new List<BarsChange>();

  public BarsTraceNode() {
    viewType = "BarsTraceView";
  }

  public override bool isLoaded {
    set {
      if (_isLoaded == value) return;
      // Runs before the base setter so spans are trimmed and fullId is filled in before anything
      // reacts to the load; it also runs when isLoaded is cleared.
      CorrectOverlaping();
      base.isLoaded = value;
    }
  }

  [XmlAttribute]
  public string hexColors {
    get {
      if (colors == null) return null;
      // The setter keeps only the good colors, so numValues is also the length of colors.
      string[] hexColorsArray = new string[numValues];
      int i = 0;
      foreach(Color32 color in colors) {
        // Alpha is dropped; e.g. Color32(255,128,0,255) becomes "#ff8000".
        hexColorsArray[i++] = "#" + color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2");
      }
      return String.Join(",", hexColorsArray);
    }
    set {
      // Entries that fail to parse are logged and skipped, so numValues counts only the good
      // colors and colors is cut to them.
      string[] strArray = value.Split(',');
      colors = new Color32[strArray.Length];
      numValues = 0;
      foreach(string str in strArray) {
        // Only the seven-character form is accepted; the first character is skipped, not checked.
        if (str != null && str.Length == 7) {
          try { 
            Color color = new Color32(byte.Parse(str.Substring(1,2), System.Globalization.NumberStyles.HexNumber),
                                 byte.Parse(str.Substring(3,2), System.Globalization.NumberStyles.HexNumber),
                                 byte.Parse(str.Substring(5,2), System.Globalization.NumberStyles.HexNumber),
                                 255);
            colors[numValues++] = color;
          } catch {
            Debug.LogError("bad " + str + " color format");
          }
        } else {
          Debug.LogError("bad " + str + " color format");
        }
      }
      Array.Resize(ref colors, numValues);
    }
  }

  [XmlIgnore]
  public override float time {
    set {
      if (_time == value) return;
      _time = value;
      if (!isLoaded) return;
      currentChanges.Clear();
      // Linear scan over all spans on each time change.
      foreach(BarsChange change in changes) {
        // Both ends are inclusive, so at the time where a trimmed span ends and the next one
        // starts, both are listed.
        if (change.startTime <= _time && _time <= change.endTime) {
          currentChanges.Add(change);
        }
      }
    }
  }

  protected override void LoadXmlTraces() {
    Debug.Log("[Load XML TimeStamps] " + path);
    using FileStream fs = new FileStream(path, FileMode.Open);
    XmlSerializer xs = new XmlSerializer(typeof(BarsChange[]));
    // The file root is a serialized BarsChange array.
    changes = (BarsChange[]) xs.Deserialize(fs);
    fs.Close();
    Debug.Log("[Loading XML Complete]");
    // Sorted by start so overlap trimming compares neighbours in time order.
    changes = changes.OrderBy(c => c.startTime).ToArray();
    isLoading = false;
    isLoaded = true;
  }

  protected override void LoadBinTraces()
  {
    Debug.Log("[Load BIN Traces] " + path);
    List<BarsChange> bcs = new List<BarsChange>();
    BarsChange bc;
    Dictionary<string, BarsChange> changeStarts = new Dictionary<string, BarsChange>();
    using FileStream fs = new FileStream(path, FileMode.Open);
    BinaryReader br = new BinaryReader(fs);
    {
      
      // Binary layout: an int32 record count, then per record a float time, one char id prefix, an
      // int32 id and numValues floats.
      int totalCount = br.ReadInt32();
      // Stops early once _isLoading is cleared; the abort is handled after the file is closed.
      for (int i = 0; i < totalCount && _isLoading; i++) {
        float time = br.ReadSingle();
        string idPreffix = br.ReadChar().ToString();
        int id = br.ReadInt32();
        // Prefix and id together key the open span; e.g. prefix 'b' and id 12 give "b12".
        string fullId = idPreffix + id.ToString();
        float[] values = new float[numValues];
        bool allZeroes = true;
        for (int j = 0; j < numValues; j++) {
          float value = br.ReadSingle();
          values[j] = value;
          if (value != 0f) allZeroes = false;
        }
        // An all-zero record ends the open span of that id at this time; with no open span it is
        // ignored.
        if (allZeroes) {
          if (changeStarts.ContainsKey(fullId)) {
            bc = changeStarts[fullId];
            bc.endTime = time;
            bcs.Add(bc);
            changeStarts.Remove(fullId);
          }
        } else {
          // A non-zero record closes any open span of the id at this time and opens a new one, so
          // for b12 the records t=1 [2,3], t=4 [5,0], t=6 [0,0] give the spans [1,4] [2,3] and
          // [4,6] [5,0].
          if (changeStarts.ContainsKey(fullId)) {
            bc = changeStarts[fullId];
            bc.endTime = time;
            bcs.Add(bc);
            changeStarts.Remove(fullId);
          }
          bc = new BarsChange();
          bc.startTime = time;
          bc.idPreffix = idPreffix;
          bc.id = id;
          bc.values = values;
          changeStarts.Add(fullId, bc);
        }
      }      
    }
    fs.Close();

    // On abort, changes is cleared and isLoaded is left unset, so the time setter keeps skipping
    // the lookup.
    if (!_isLoading) {
      Debug.Log("[Loading BIN Aborted] " + path);
      changes = null;
      isLoading = false;
      return;
    }
    // Spans are added in the order they close, not by start time.
    changes = bcs.ToArray();
    Debug.Log("[Loading BIN Complete] " + path);
    isLoading = false;
    isLoaded = true;
  }

  /// <summary>
  /// One binary record, either a span start with its values or a span end.
  /// </summary>
  public class TimeBarsChange
  {
    public float time;
    public string idPreffix;
    public int id;
    public float[] values;
  }

  /// <summary>
  /// Writes changes in the layout LoadBinTraces reads, to path with its last three characters
  /// replaced by "bin", e.g. "trace.xml" becomes "trace.bin".
  /// </summary>
  private void SaveBin() {
    Debug.Log("[Saving BIN] " + path.Substring(0, path.Length-3) + "bin");
    List<TimeBarsChange> tbcs = new List<TimeBarsChange>();
    TimeBarsChange tbc;
    for (int i = 0; i < changes.Length; i++)
    {
      BarsChange bc = changes[i];
      tbc = new TimeBarsChange();
      tbc.time = bc.startTime;
      tbc.idPreffix = bc.idPreffix;
      tbc.id = bc.id;
      tbc.values = bc.values;
      tbcs.Add(tbc);
      tbc = new TimeBarsChange();
      tbc.time = bc.endTime;
      tbc.idPreffix = bc.idPreffix;
      tbc.id = bc.id;
      // The end record carries zeros of the same length, which the loader reads as closing the
      // span.
      tbc.values = new float[bc.values.Length];
      tbcs.Add(tbc);
    }
    // Records must be in time order for the loader's open and close pairing.
    tbcs = tbcs.OrderBy(t => t.time).ToList();
    using FileStream fs1 = new FileStream(path.Substring(0, path.Length-3) + "bin", FileMode.Create);
    BinaryWriter writer = new BinaryWriter(fs1);
    writer.Write(tbcs.Count);
    foreach(TimeBarsChange change in tbcs)
    {
      writer.Write(change.time);
      // Only the first character of the prefix is written, matching the single ReadChar on load.
      writer.Write(change.idPreffix[0]);
      writer.Write(change.id);
      foreach(float value in change.values) {
        writer.Write(value);
      }
    }
    fs1.Close();
    Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length-3) + "bin");
  }

  /// <summary>
  /// Walks the spans in array order and fills fullId. When a span and the one after it share an id
  /// and overlap, it pulls the first one's end back to the second one's start; e.g. b12 [0,10]
  /// followed by b12 [6,12] becomes [0,6]. A span of another id in between stops the comparison.
  /// </summary>
  private void CorrectOverlaping()
  {
    // Fewer than two spans cannot overlap.
    if (changes == null || changes.Length < 2) return;
    BarsChange prev = null;
    foreach (BarsChange cur in changes) {
      cur.fullId = cur.idPreffix + cur.id.ToString();
      if (prev != null) {
        if (prev.fullId == cur.fullId && cur.startTime < prev.endTime) {
          prev.endTime = cur.startTime;
        }
      }
      prev = cur;
    }
  }
}
}
