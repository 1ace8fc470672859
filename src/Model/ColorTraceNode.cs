/*
 * Holds a color trace: per-id color spans loaded from XML or from a binary stream of timestamped
 * color records. Once loaded, the time setter collects every span that covers the current time.
 * The binary loader pairs records into spans per prefix-and-id key, and SaveBin writes the spans
 * back in the same record form. SaveXml writes them as XML beside path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
 
namespace Model {
  public class ColorTraceNode : TraceNode
  {
    /// <summary>
    /// Rebuilt by the time setter; holds every span whose inclusive range contains the current
    /// time.
    /// </summary>
    public List<ColorChange> currentChanges = new List<ColorChange>();
    public ColorChange[] colorChanges;

    public ColorTraceNode()
    {
      viewType = "ColorTraceView";
    }

    [XmlIgnore]
    public override float time {
      set {
        if (_time == value) return;
        _time = value;
        if (!isLoaded) return;
        currentChanges.Clear();
        foreach(ColorChange colorChange in colorChanges) {
          if (colorChange.startTime <= _time && _time <= colorChange.endTime) {
            currentChanges.Add(colorChange);
          }
        }
      }
    }

    protected override void LoadBinTraces()
    {
      Debug.Log("[Load BIN Traces] " + path);
      List<ColorChange> ccs = new List<ColorChange>();
      ColorChange cc;
      Dictionary<string, ColorChange> changeStarts = new Dictionary<string, ColorChange>();
      using FileStream fs = new FileStream(path, FileMode.Open);
      BinaryReader br = new BinaryReader(fs);
      {
        
        // Binary layout: an int32 record count, then per record a float time, one char id prefix,
        // an int32 id and an int32 packed color.
        int totalCount = br.ReadInt32();
        for (int i = 0; i < totalCount && _isLoading; i++) {
          float time = br.ReadSingle();
          string idPreffix = br.ReadChar().ToString();
          int id = br.ReadInt32();
          string fullId = idPreffix + id.ToString();
          int colorValue = br.ReadInt32();
          // 16777215 acts as the end marker: it closes the open span of that id and opens none.
          if (colorValue == 16777215) {
            if (changeStarts.ContainsKey(fullId)) {
              cc = changeStarts[fullId];
              cc.endTime = time;
              ccs.Add(cc);
              changeStarts.Remove(fullId);
            }
          } else {
            // Any other color closes the open span of the id at this time and opens a new one;
            // e.g. for c3, color A at t=2, color B at t=5 and 16777215 at t=7 give [2,5] A and
            // [5,7] B.
            if (changeStarts.ContainsKey(fullId)) {
              cc = changeStarts[fullId];
              cc.endTime = time;
              ccs.Add(cc);
              changeStarts.Remove(fullId);
            }
            cc = new ColorChange();
            cc.startTime = time;
            cc.idPreffix = idPreffix;
            cc.id = id;
            cc.colorValue = colorValue;
            changeStarts.Add(fullId, cc);
          }
        }
      }
      fs.Close();
      // After an abort, the spans are cleared and isLoaded stays unset.
      if (!_isLoading) {
        Debug.Log("[Loading BIN Aborted] " + path);
        colorChanges = null;
        isLoading = false;
        return;
      }
      this.colorChanges = ccs.ToArray();
      Debug.Log("[Loading BIN Complete] " + path);
      isLoading = false;
      isLoaded = true;

    }

    protected override void LoadXmlTraces() {
      Debug.Log("[Load XML TimeStamps] " + path);
      using FileStream fs = new FileStream(path, FileMode.Open);
      XmlSerializer xs = new XmlSerializer(typeof(ColorChange[]));
      this.colorChanges = (ColorChange[]) xs.Deserialize(fs);
      fs.Close();
      Debug.Log("[Loading XML Complete]");
      isLoading = false;
      isLoaded = true;
    }

    /// <summary>
    /// Writes colorChanges as XML to path with its last three characters replaced by "xml".
    /// </summary>
    private void SaveXml() {
      Debug.Log("[Saving XML] " + path.Substring(0, path.Length-3) + "xml");
      XmlSerializer xs = new XmlSerializer(typeof(ColorChange[]));
      using FileStream fs = new FileStream(path.Substring(0, path.Length-3) + "xml", FileMode.Create);
      xs.Serialize(fs, this.colorChanges);
      fs.Close();
      Debug.Log("[Saving XML complete] " + path.Substring(0, path.Length-3) + "xml");
    }

    /// <summary>
    /// Writes each span as a start record with its color and an end record carrying 16777215,
    /// sorted by time so the loader can pair them.
    /// </summary>
    private void SaveBin() {
      Debug.Log("[Saving BIN] " + path.Substring(0, path.Length-3) + "bin");
      List<TimeColorChange> tccs = new List<TimeColorChange>();
      TimeColorChange tcc;
      for (int i = 0; i < colorChanges.Length; i++)
      {
        ColorChange cc = colorChanges[i];
        tcc = new TimeColorChange();
        tcc.time = cc.startTime;
        tcc.idPreffix = cc.idPreffix;
        tcc.id = cc.id;
        tcc.colorValue = cc.colorValue;
        tccs.Add(tcc);
        tcc = new TimeColorChange();
        tcc.time = cc.endTime;
        tcc.idPreffix = cc.idPreffix;
        tcc.id = cc.id;
        tcc.colorValue = 16777215;
        tccs.Add(tcc);
      }
      tccs = tccs.OrderBy(t => t.time).ToList();
      using FileStream fs1 = new FileStream(path.Substring(0, path.Length-3) + "bin", FileMode.Create);
      BinaryWriter writer = new BinaryWriter(fs1);
      writer.Write(tccs.Count);
      foreach(TimeColorChange change in tccs)
      {
        writer.Write(change.time);
        // Only the first character of the prefix is stored, matching ReadChar on load.
        writer.Write(change.idPreffix[0]);
        writer.Write(change.id);
        writer.Write(change.colorValue);
      }
      fs1.Close();
      Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length-3) + "bin");
    }
  }

  /// <summary>
  /// One record of the color binary format.
  /// </summary>
  public class TimeColorChange
  {
    public float time;
    public string idPreffix;
    public int id;
    public int colorValue;
  }
}
