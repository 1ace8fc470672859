/*
 * A node with a looping clock: time wraps within duration, and selecting the node registers it
 * with MainNode as a time object.
 */
using System.Xml.Serialization;

namespace Model
{
  public class TimeNode : Node, ITimeObject
  {

    protected float _time;
    protected float _duration = 180;

    public TimeNode()
    {
    }

    [XmlIgnore]
    public virtual float time
    {
      get { return _time; }
      set {
        // Values at or above duration wrap. With the default 180, setting 200 stores 20; values
        // below duration are kept as given.
        if(value >= _duration)
        {
          value %= _duration;
        }
        _time = value;
      } 
    }

    [XmlAttribute]
    public float duration
    {
      get { return _duration; }
      set
      {
        if (_duration == value)
        {
          return;
        }
        this._duration = value;
      }
    }

    [XmlAttribute]
    public override bool isSelected
    {
      get { return _isSelected; }
      set {
        if (_isSelected == value)
        {
          return;
        }
        // The base setter stores the flag first, then the node is registered with or removed from
        // MainNode.
        base.isSelected = value;
        if (value)
        {
          MainNode.instance.AddTimeObject(this);
        }
        else
        {
          MainNode.instance.RemoveTimeObject(this);
        }
      }
    }
  }
}
