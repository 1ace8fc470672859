/*
 * A time node whose trace data is read from a file on a background thread. Setting src builds the
 * file path under Main.dataPath. Load checks the node's state and that the file exists, then
 * starts a thread whose body a subclass supplies by overriding LoadBinTraces or LoadXmlTraces.
 * Unload only clears isLoading, which a loader can watch to stop early. Selecting the node
 * registers it with MainNode as a trace and, through TimeNode, as a time object.
 */
using UnityEngine;
using System.Xml.Serialization;

using System.IO;
using System.Threading;

namespace Model
{
  public class TraceNode : TimeNode, ITimeObject, ITrace
  {

    protected Thread loadThread;

    protected bool _isLoading;

    [XmlIgnore]
    public bool isLoading
    {
      get { return _isLoading; }
      set { _isLoading = value; }
    }

    protected bool _isLoaded;

    [XmlIgnore]
    public virtual bool isLoaded
    {
      get { return _isLoaded; }
      set { _isLoaded = value; }
    }

    protected string path;

    protected string _src;

    [XmlAttribute]
    public float interval;
    
    [XmlAttribute]
    public override bool isSelected
    {
      get
      {
        return base.isSelected;
      }
      set
      {
        if (_isSelected == value)
        {
          return;
        }
        base.isSelected = value;
        if (value)
        {
          MainNode.instance.AddTrace(this);
        }
        else
        {
          MainNode.instance.RemoveTrace(this);
        }
      }
    }

    [XmlAttribute]
    public string src
    {
      get
      {
        return _src;
      }
      set
      {
        _src = value;
        // The full path is rebuilt each time src is set, so src must be set before Load.
        path = Main.dataPath + value;
      }
    }

    public virtual void Load()
    {
      if (isLoaded)
      {
        throw new UnityException("TrafficNode [id:" + id + "] is alreary loaded!");
      }
      if (isLoading)
      {
        throw new UnityException("TrafficNode [id:" + id + "] is loading now!");
      }
      if (!File.Exists(path))
      {
        throw new UnityException("File " + path + " not found!");
      }

      isLoading = true;

      // Only "bin" and "xml" endings create a thread; any other ending throws and leaves the node
      // free to load again.
      switch (_src.Substring(_src.Length - 3))
      {
        case "bin":
          // Loader threads get a maximum stack size of 100 MB (1024 × 1024 × 100 bytes).
          loadThread = new Thread(LoadBinTraces, 1024 * 1024 * 100);
          break;
        case "xml":
          loadThread = new Thread(LoadXmlTraces, 1024 * 1024 * 100);
          break;
        default:
          isLoading = false;
          throw new UnityException("File " + path + " is neither bin nor xml!");
      }
      loadThread.Start();
    }

    public virtual void Unload()
    {
      _isLoading = false;
    }

    protected virtual void LoadBinTraces()
    {
      Debug.Log("to override!");
    }

    protected virtual void LoadXmlTraces()
    {
      Debug.Log("to override!");
    }
  }
}
