/*
 * One chart state: flat values held from startTime to endTime.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Model {
	public class ChartChange
	{
		[XmlAttribute]
		public float startTime;
    
		[XmlAttribute]
		public float endTime;
    
		public float[] values;
	}
}
