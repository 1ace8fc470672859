/*
 * One interval during which an entity, keyed by prefix plus number, shows a set of icon ids; an
 * infinite endTime means the interval never closes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model {

	public class IconsChange {

		[XmlAttribute]
		public float startTime;

		[XmlAttribute]
		public float endTime = float.PositiveInfinity;

		[XmlAttribute]
		public string id1Preffix;
		
		[XmlAttribute]
		public int id1;

		[XmlIgnore]
		public string fullId;

		public List<int> iconIds = new List<int>();
	
		public IconsChange() { }

		/// <summary>
		/// Copies the entity identity and gives the copy its own icon list, but not the times, so
		/// the caller sets startTime and endTime stays infinite.
		/// </summary>
		public IconsChange Clone() {
			return new IconsChange {
				id1Preffix = id1Preffix,
				id1 = id1,
				iconIds = new List<int>(iconIds)
			};
		}

	}
}
