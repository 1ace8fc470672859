/*
 * One styled line between two entities, each a prefix plus number; defaults are an infinite end,
 * second id -1 and a space prefix.
 */
using System.Xml.Serialization;

namespace Model {
	public class LineChange {

		[XmlAttribute]
		public float startTime;

		[XmlAttribute]
		public float endTime = float.PositiveInfinity;

		[XmlAttribute]
		public string id1Preffix;

		[XmlAttribute]
		public string id2Preffix = " ";

		[XmlAttribute]
		public int id1;
		
		[XmlAttribute]
		public int id2 = -1;
		
		[XmlAttribute]
		public int styleId;
	
		public LineChange() { }
	
	}
}
