/*
 * Holds a bar chart trace whose bar values change over time, with serialized layout and label
 * settings, and tracks the one state that covers the current time. States come from XML, where
 * overlaps are trimmed in file order, or from a binary stream of per-slot records. LoadBinTraces
 * groups those records by timestamp, chains them into spans and carries forward the slots a
 * timestamp leaves unset. numBars and numValues fix the size of every bar-major values array, so
 * both must be set before a binary load; the hexColors setter sets numValues. SaveBin writes the
 * states back in the per-slot form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
 
namespace Model {
  public class ChartTraceNode : TraceNode
  {
  	[XmlAttribute]
  	public float hOffset;
   
  	[XmlAttribute]
  	public float vOffset;
   
  	[XmlAttribute]
  	public byte numBars;
   
  	[XmlAttribute]
  	public float maxValue;

    [XmlAttribute]
    public float barWidth = 40;

    [XmlAttribute]
    public float barHeight = 100;

    [XmlAttribute]
    public float barGap = 10;

    [XmlAttribute]
    public float padding = 30f;

    [XmlAttribute]
    public string xLabel;

    [XmlAttribute]
    public string yLabel;

    /// <summary>
    /// Comma-joined form of _xLabels; the setter splits on commas, so a single label cannot contain
    /// one.
    /// </summary>
    [XmlAttribute]
    public string xLabels {
      get {
        return _xLabels != null ? String.Join(",", _xLabels) : null;
      }
      set {
        _xLabels = value.Split(',');
      }
    }
    public string[] _xLabels;

    [XmlAttribute]
    public float xLabelDistance = 8;

    [XmlAttribute]
    public float yLabelDistance = 8;

    [XmlAttribute]
    public int xLabelFontSize = 12;

    [XmlAttribute]
    public int yLabelFontSize = 12;

    [XmlAttribute]
    public bool isMaxValueVisible;

    /// <summary>
    /// Values per bar; the hexColors setter sets it to the number of colors that parsed, and values
    /// arrays are indexed bar * numValues + value.
    /// </summary>
    public byte numValues;
   
    public Color32[] colors;

    [XmlAttribute]
    public string align = "rb";
    
  	[XmlAttribute]
    public string hexColors {
      get {
        if (colors == null) return null;
        string[] hexColorsArray = new string[numValues];
        int i = 0;
        foreach(Color32 color in colors) {
          hexColorsArray[i++] = "#" + color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2");
        }
        return String.Join(",", hexColorsArray);
      }
      set {
        string[] strArray = value.Split(',');
        colors = new Color32[strArray.Length];
        numValues = 0;
        foreach(string str in strArray) {
          if (str != null && str.Length == 7) {
            try { 
              Color color = new Color32(byte.Parse(str.Substring(1,2), System.Globalization.NumberStyles.HexNumber),
                                   byte.Parse(str.Substring(3,2), System.Globalization.NumberStyles.HexNumber),
                                   byte.Parse(str.Substring(5,2), System.Globalization.NumberStyles.HexNumber),
                                   255);
              this.colors[numValues++] = color;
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

    public ChartChange[] changes;

    /// <summary>
    /// The state covering the current time, or null; the time setter keeps it up to date.
    /// </summary>
    public ChartChange currentChange;

    public ChartTraceNode() {
      viewType = "ChartTraceView";
    }

    [XmlIgnore]
    public override float time {
      set {
        if (_time == value) return;
        _time = value;
        if (!isLoaded) return;
        // The cached state is reused while the time stays within its inclusive range. Otherwise a
        // linear scan takes the first covering state, or leaves null in a gap.
        if (currentChange == null ||
            value < currentChange.startTime ||
            currentChange.endTime < value)
        {
          currentChange = null;
          foreach(ChartChange change in changes) {
            if (change.startTime <= _time && _time <= change.endTime) {
              currentChange = change;
              break;
            }
          }
        }
      }
    }

  	protected override void LoadXmlTraces() {
  	  Debug.Log("[Load XML TimeStamps] " + path);
      using FileStream fs = new FileStream(path, FileMode.Open);
      XmlSerializer xs = new XmlSerializer(typeof(ChartChange[]));
      ChartChange[] loadedChartChanges = (ChartChange[]) xs.Deserialize(fs);
      ChartChange prev = null;
      // Trims in file order without sorting, pulling each state's end back to the next one's start
      // when they overlap; e.g. [0,10] followed by [8,12] gives [0,8].
      foreach (ChartChange cur in loadedChartChanges) {
        if (prev != null) {
          if (cur.startTime < prev.endTime) {
            prev.endTime = cur.startTime;
          }
        }
        prev = cur;
      }
      fs.Close();
      Debug.Log("[Loading XML Complete]");
      changes = loadedChartChanges;
      isLoading = false;
      isLoaded = true;
  	}


    protected override void LoadBinTraces()
    {
      Debug.Log("[Load BIN Traces] " + path);
      Dictionary<float,TimeChartMultiChange> changesDictionary = new Dictionary<float,TimeChartMultiChange>();
      using FileStream fs = new FileStream(path, FileMode.Open);
      BinaryReader br = new BinaryReader(fs);
      {
        
        // Binary layout: an int32 record count, then per record a float time, a byte bar index, a
        // byte value index and a float value.
        int totalCount = br.ReadInt32();
        for (int i = 0; i < totalCount && _isLoading; i++) {
          float time = br.ReadSingle();
          byte barIndex = br.ReadByte();
          byte valueIndex = br.ReadByte();
          float value = br.ReadSingle();
          TimeChartMultiChange cur;
          // Records are grouped by exact float time into one state, whose slots start at -1,
          // meaning not set at that time.
          if (changesDictionary.ContainsKey(time)) {
            cur = changesDictionary[time];
          } else {
            cur = new TimeChartMultiChange(time, numBars, numValues);
            changesDictionary.Add(time, cur);
          }
          // A later record for the same slot and time overwrites an earlier one.
          cur.SetValue(barIndex, valueIndex, value);
        }
      }
      fs.Close();


      List<TimeChartMultiChange> changes = changesDictionary.Values.ToList();
      // States are chained in time order.
      changes = changes.OrderBy(c => c.time).ToList();

      List<ChartChange> outChanges = new List<ChartChange>();
      TimeChartMultiChange prevChange = null;
      // Each state ends where the next one begins. Correct then fills the next state's unset slots
      // from the previous one, and an all-zero state, whether given or after filling, breaks the
      // chain. E.g. with one bar of two values, the states t0 [5,3], t4 [7,-1] and t9 [0,0] yield
      // [0,4] [5,3] and [4,9] [7,3]; t9 itself is not emitted.
      foreach(TimeChartMultiChange change in changes) {
        if (prevChange != null) {
          prevChange.endTime = change.time;
          outChanges.Add(prevChange.GetChartChange());
          // Checked before Correct, since unset -1 slots keep a state from counting as all zero
          // until they are filled.
          bool curChangeIsAllZero = change.IsAllZero();
          bool prevChangeIsAllZero = prevChange.Correct(change).IsAllZero();

          if (curChangeIsAllZero || prevChangeIsAllZero) {
            prevChange = null;
          } else {
            prevChange = change;
          }

        } else {
          // A chain starts only at a state with some set, non-zero slot; SetAsFirst turns its
          // unset slots into zeros because there is nothing before them to copy.
          if (change.IsAllZeroOrNull()) continue;
          change.SetAsFirst();
          prevChange = change;
        }

      }
      // The last state, if still open, lasts to the end.
      if (prevChange != null) outChanges.Add(prevChange.GetChartChange());
      if (!_isLoading) {
        Debug.Log("[Loading BIN Aborted] " + path);
        this.changes = null;
        isLoading = false;
        return;
      }
      this.changes = outChanges.ToArray();
      Debug.Log("[Loading BIN Complete] " + path);
      isLoading = false;
      isLoaded = true;

    }

  	/// <summary>
  	/// One per-slot record of the binary format.
  	/// </summary>
  	public class TimeChartChange
    {
       	public float time;
       
    	public byte barIndex;
       
    	public byte valueIndex;
       
    	public float value;
    }

	/// <summary>
	/// One timestamp's full set of slots during loading; -1 marks a slot that no record set.
	/// </summary>
	public class TimeChartMultiChange
    {
       	public float time;
    	
        public float endTime;
       
    	public float[] values;

        private int numValuesInBar;

        private int numValues;

        public TimeChartMultiChange() {}

        public TimeChartMultiChange(float time, byte numBars, byte numValuesInBar)
        {
            this.time = time;
            // Stays open-ended until the following state in the chain sets endTime.
            this.endTime = float.PositiveInfinity;
            this.numValuesInBar = numValuesInBar;
            // Flat size; e.g. 3 bars of 2 values make 6 slots.
            numValues = numBars * numValuesInBar;
            this.values = new float[numValues];
            for(int i = 0; i < numValues; i++) {
              values[i] = -1;
            }
        }

        public bool IsAllZero()
        {
			foreach(float value in values) {
      	  		if (value != 0f) return false;
      	  	}
      	  	return true;
        }

        /// <summary>
        /// Unlike IsAllZero, this also counts unset -1 slots as empty.
        /// </summary>
        public bool IsAllZeroOrNull()
        {
			foreach(float value in values) {
      	  		if (value != 0f && value != -1f) return false;
      	  	}
      	  	return true;
        }

        public void SetValue(byte barIndex, byte valueIndex, float value)
        {
            // Bar-major index; e.g. bar 2, value 1, with 2 values per bar gives slot 5.
            values[barIndex * numValuesInBar + valueIndex] = value;
        }

        /// <summary>
        /// Copies this state's value into each unset slot of next and returns next, so values carry
        /// forward until a record changes them.
        /// </summary>
        public TimeChartMultiChange Correct(TimeChartMultiChange next)
        {
          for(int i = 0; i < numValues; i++) {
            if (next.values[i] == -1f) {
              next.values[i] = values[i];
            }            
          }
          return next;
        }

        public void SetAsFirst() 
        {
          for(int i = 0; i < numValues; i++) {
            if (values[i] == -1f) {
              values[i] = 0f;
            }
          }
        }

        /// <summary>
        /// Shares the values array rather than copying it; Correct writes only into the following
        /// state, so arrays already emitted do not change later.
        /// </summary>
        public ChartChange GetChartChange()
        {
          return new ChartChange {
          	startTime = time,
            endTime = endTime,
            values = values
          };
        }
    }

    /// <summary>
    /// Writes, sorted by time, every slot of each state at its start and a zero for every slot at
    /// its end, to path with its last three characters replaced by "bin".
    /// </summary>
    private void SaveBin() {
      Debug.Log("[Saving BIN] " + path.Substring(0, path.Length-3) + "bin");
      List<TimeChartChange> tcc = new List<TimeChartChange>();
      TimeChartChange change;
      foreach(ChartChange c in changes) {
        for(byte barIndex = 0; barIndex < numBars; barIndex++)
          for(byte valueIndex = 0; valueIndex < numValues; valueIndex++) {
            change = new TimeChartChange();
            change.time = c.startTime;
            change.barIndex = barIndex;
            change.valueIndex = valueIndex;
            // Uses numValues as the number of values per bar, matching the layout LoadBinTraces
            // builds.
            change.value = c.values[barIndex * numValues + valueIndex];
            tcc.Add(change);
          }
        for(byte barIndex = 0; barIndex < numBars; barIndex++)
          for(byte valueIndex = 0; valueIndex < numValues; valueIndex++) {
            change = new TimeChartChange();
            change.time = c.endTime;
            change.barIndex = barIndex;
            change.valueIndex = valueIndex;
            change.value = 0f;
            tcc.Add(change);
          }
      }
      // OrderBy is stable, so when a state ends where the next array entry starts, its zeros come
      // first. On reload the later records overwrite them, and the next state's values win.
      tcc = tcc.OrderBy(tbc => tbc.time).ToList();
      using FileStream fs1 = new FileStream(path.Substring(0, path.Length-3) + "bin", FileMode.Create);
      BinaryWriter writer = new BinaryWriter(fs1);
      writer.Write(tcc.Count);
      foreach(TimeChartChange tc in tcc)
      {
        writer.Write(tc.time);
        writer.Write(tc.barIndex);
        writer.Write(tc.valueIndex);
        writer.Write(tc.value);
      }
      fs1.Close();
      Debug.Log("[Saving BIN complete] " + path.Substring(0, path.Length-3) + "bin");
    }

  }
}
