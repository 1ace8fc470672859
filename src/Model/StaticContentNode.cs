using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

namespace Model {
	public class StaticContentNode : Node {

		[XmlAttribute]
		public string src;

		[XmlIgnore]
		public Texture2D texture;

		[XmlAttribute]
		public string align = "cm";

		[XmlAttribute]
		public override bool isSelected {
			get {
				return base.isSelected;
			}
			// Selection drives the shared popup container: selecting shows this node, and
			// deselecting clears the container only while it still shows this node, so a newer
			// popup is not removed.
			set {
			    if (_isSelected == value) return;
			    base.isSelected = value;
                var popupContainer = MainNodeView.instance.popupContainer;
				if (value) {
                    popupContainer.node = this;
				}
				else if (popupContainer.node == this) {
					popupContainer.node = null;
				}
			}
		}
	}
}
