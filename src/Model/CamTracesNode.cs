/*
 * Serializes a time and a duration as attributes through plain backing fields, with no checks or
 * side effects.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Model {
public class CamTracesNode : Node, ITimeObject {

  private float _time;

  private float _duration;

  public CamTracesNode() {

  }

  [XmlAttribute]
  public float time {
    get {
      return _time;
    }
    set {
      _time = value;
    }
  }

  [XmlAttribute]
  public float duration {
    get {
      return _duration;
    }
    set {
      _duration = value;
    }
  }
}
}
