/*
 * A time span with a phase label, read from XML attributes.
 */
using System.Xml.Serialization;

namespace Model
{
  public class Period
  {
    [XmlAttribute]
    public float startTime;
    [XmlAttribute]
    public float endTime;
    [XmlAttribute]
    public string phase;
  }
}
