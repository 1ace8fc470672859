/*
 * One color span for an id, from startTime to endTime; the color is serialized as a "#rrggbb"
 * attribute and can also be read or set as a packed integer.
 */
using System.Xml.Serialization;
using UnityEngine;
 
namespace Model {
public class ColorChange {

  [XmlAttribute]
  public float startTime;

  [XmlAttribute]
  public float endTime;

  [XmlAttribute]
  public string idPreffix;

  [XmlAttribute]
  public int id;

  [XmlIgnore]
  public Color32 color;

  [XmlIgnore]
  public int colorValue {
    get {
      // Packs red, green and blue into one int; e.g. (0x12,0x34,0x56) gives 0x123456. Alpha is
      // dropped here and set back to 255 by the setter.
      return color.r << 16 | color.g << 8 | color.b;
    }
    set {
      color = new Color32(
        (byte)((value & 0xFF0000) >> 16),
        (byte)((value & 0xFF00) >> 8),
        (byte)(value & 0xFF),
        255
      );
    }
  }

  [XmlAttribute]
  public string hexColor {
    get {
      return "#" + color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2");
    }
    set {
      // Malformed input is logged and leaves color unchanged.
      if (value != null && value.Length == 7) {
        try { 
          color = new Color32(
            byte.Parse(value.Substring(1,2), System.Globalization.NumberStyles.HexNumber),
            byte.Parse(value.Substring(3,2), System.Globalization.NumberStyles.HexNumber),
            byte.Parse(value.Substring(5,2), System.Globalization.NumberStyles.HexNumber),
            255
          );
        } catch {
          Debug.LogError("bad " + value + " color format");
        }
      } else {
        Debug.LogError("bad " + value + " color format");
      }
    }
  }
}
}
