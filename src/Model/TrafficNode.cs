/*
 * A trace node for moving objects whose data is a sequence of steps spaced interval seconds apart,
 * each step a TimeStamp of positions. Setting time maps it to a step index plus a fractional
 * progress within that step. The binary loader runs on the loader thread and sets numSteps,
 * duration and steps from the file.
 */
using UnityEngine;

using System.Xml.Serialization;
using System.IO;

namespace Model
{
  public class TrafficNode : TraceNode
  {
    [XmlIgnore]
    public float progress;

    [XmlIgnore]
    public bool isStepChanged;

    [XmlAttribute]
    public string mobileType;

    public TimeStamp[] steps;

    [XmlIgnore]
    public int numSteps;

    private int _stepIndex = -1;

    public TrafficNode()
    {
      viewType = "TrafficView";
    }

    public override float time
    {
      set
      {
        base.time = value;
        // With interval 0.5, time 1.3 gives step 2 and progress (1.3 − 1.0) / 0.5 = 0.6.
        stepIndex = Mathf.FloorToInt(_time / interval);
        progress = (_time - (_stepIndex * interval)) / interval;
      }
    }

    [XmlIgnore]
    public int stepIndex
    {
      get {
        return _stepIndex;
      }
      set
      {
        if (_stepIndex == value)
        {
          return;
        }
        _stepIndex = value;
        // Any change raises isStepChanged, and an index at or past numSteps is stored as -1.
        isStepChanged = true;
        if (value < numSteps)
        {
          _stepIndex = value;
        }
        else
        {
          _stepIndex = -1;
        }
      }
    }

    /// <summary>
    /// The layout written here is a leading count of steps followed by, for each step, its trace
    /// count and the fields of each position, the angle mirrored back as LoadBinTraces reads it.
    /// </summary>
    private void SaveBin()
    {
      Debug.Log("[Save BIN] " + path);
      int numTraces = 0;
      foreach (TimeStamp n in this.steps)
      {
        numTraces += n.traces.Length;
      }
      using FileStream fs = new FileStream(path.Substring(0, path.Length - 3) + "bin", FileMode.Create);
      BinaryWriter w = new BinaryWriter(fs);
      w.Write(this.steps.Length);
      foreach (TimeStamp t in this.steps)
      {
        w.Write(t.traces.Length);
        foreach (Position position in t.traces)
        {
          w.Write(position.id);
          w.Write(position.x);
          w.Write(position.y);
          w.Write(180f - position.angle);
          w.Write(position.indexOfNext);
        }
      }
      w.Close();
      Debug.Log("[Save BIN Complete] " + path);
    }

    protected override void LoadBinTraces()
    {
      Debug.Log("[Load BIN Traces] " + path);

      using FileStream fs = new FileStream(path, FileMode.Open);
      BinaryReader r = new BinaryReader(fs);

      numSteps = r.ReadInt32();
      // Duration follows the file: 100 steps at interval 0.5 give 50 seconds, so time wraps at the
      // end of the data.
      _duration = numSteps * interval;
      steps = new TimeStamp[numSteps];

      // Checking _isLoading on each step lets Unload stop the read between steps. An aborted read
      // discards the partial steps below.
      for (int i = 0; i < numSteps && _isLoading; i++)
      {
        TimeStamp step = steps[i] = new TimeStamp();
        int numTraces = r.ReadInt32();
        Position[] traces = step.traces = new Position[numTraces];
        for (int j = 0; j < numTraces; j++)
        {
          Position trace = traces[j] = new Position();
          trace.id = r.ReadInt32();
          trace.x = r.ReadSingle();
          trace.y = r.ReadSingle();
          // Reverses the mirroring: an angle of 30 is stored as 150 and read back as 30.
          trace.angle = 180f - r.ReadSingle();
          trace.indexOfNext = r.ReadInt32();
        }
      }

      fs.Close();
      if (!_isLoading)
      {
        Debug.Log("[Loading BIN Aborted] " + path);
        steps = null;
        isLoading = false;
        return;
      }
      Debug.Log("[Loading BIN Complete] " + path);
      isLoading = false;
      isLoaded = true;
    }
  }
}
