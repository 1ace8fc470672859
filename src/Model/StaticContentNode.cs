using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

namespace Model {
	public class StaticContentNode : Node {

		[XmlAttribute]
		public string src;

		[XmlIgnore]
		public Texture2D texture;

		/// <summary>
		/// Alignment code for the content, read as given.
		/// </summary>
		[XmlAttribute]
		public string align = "cm";

		/// <summary>
		/// Only one static node shows in the popup at a time; deselecting clears the popup only if
		/// it still shows this node.
		/// </summary>
		[XmlAttribute]
		public override bool isSelected {
			get {
				return base.isSelected;
			}
			set {
			    if (_isSelected == value) return;
			    base.isSelected = value;
                var tmp = MainNodeView.instance.popupContainer;
				if (value) {
                    tmp.node = this;
				}
				else if (tmp.node == this) {
					tmp.node = null;
				}
			}
		}
	}
}
