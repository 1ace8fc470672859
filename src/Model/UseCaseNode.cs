/*
 * A node tied to a grid by id, with grid-0 as the default.
 */
using System.Xml.Serialization;

namespace Model
{
  public class UseCaseNode : Node
  {
    [XmlAttribute]
    public string gridId = "grid-0";
  }
}
