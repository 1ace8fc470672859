/*
 * Serialized grid settings: offsets, a replaceBuildings flag defaulting to true, and repeat counts
 * defaulting to one.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Model {
  public class GridNode : Node {
    [XmlAttribute]
    public float hOffset;

    [XmlAttribute]
    public float vOffset;

    [XmlAttribute]
    public bool replaceBuildings = true;

    [XmlAttribute]
    public int repeatH = 1;

    [XmlAttribute]
    public int repeatV = 1;

  }
}
