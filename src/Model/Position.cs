/*
 * XML record of an id, coordinates, an angle and further per-sample values, with no behaviour of
 * its own.
 */
using System.Xml.Serialization;

namespace Model {
	public class Position {

		[XmlAttribute]
		public int id;

		[XmlAttribute]
		public float x;	

		[XmlAttribute]
		public float y;	

		[XmlAttribute]
		public float angle;	

		[XmlAttribute]
		public int indexOfNext;	

		[XmlAttribute]
		public bool isLeaving;	

		[XmlAttribute]
		public float dX;	

		[XmlAttribute]
		public float dY;	

		[XmlAttribute]
		public float dAngle;	

		public Position() { }

	}
}
