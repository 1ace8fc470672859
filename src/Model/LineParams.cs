/*
 * Holds drawing settings for one line, read from XML attributes: color, thickness, dash pattern,
 * offset, and arrow and circle options at both ends.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Model {
    public class LineParams {

        [XmlAttribute]
        public int id;
        [XmlAttribute]
        public bool isAnimated;
        [XmlIgnore]
        public Color color = Color.white;
        [XmlAttribute]
        public float thickness = 1f;
        private float _dash;
        private float _gap;
        [XmlAttribute]
        public float offset;
        /// <summary>
        /// The default string matches the default Color.white.
        /// </summary>
        private string _hexColor = "#ffffff";
        [XmlIgnore]
        public bool isContinious = true;
        [XmlAttribute]
        public int fromArrow = -1;
        [XmlAttribute]
        public int toArrow = -1;
        [XmlAttribute]
        public float fromArrowDistance = -1;
        [XmlAttribute]
        public float toArrowDistance = -1;
        [XmlAttribute]
        public bool fromCircle = true;
        [XmlAttribute]
        public bool toCircle = true;

        public LineParams() { }

        /// <summary>
        /// A default color argument is new Color(), which is transparent black. Only color is set
        /// here; hexColor keeps its default string.
        /// </summary>
        public LineParams(Color color = new Color(), float thickness = 1f, bool isAnimated = false, float dash = 0,
            float gap = 0, int fromArrow = -1, int toArrow = -1, float offset = 0, 
            bool drawFromCircle = true, bool drawToCircle = true) {
            this.color = color;
            this.thickness = thickness;
            this.isAnimated = isAnimated;
            this.dash = dash;
            this.gap = gap;
            this.offset = offset;
            this.fromArrow = fromArrow;
            this.toArrow = toArrow;
            this.fromCircle = drawFromCircle;
            this.toCircle = drawToCircle;
            this.isContinious = dash*gap == 0;
        }

        [XmlAttribute]
        public string hexColor {
            get { return _hexColor; }
            // The new string is stored before it is checked, so an unparsable value is still
            // returned by the getter while color keeps its old value. Accepted forms are #rrggbb
            // and 0xrrggbb; e.g. #ff8000 gives Color32(255, 128, 0, 255), always fully opaque.
            set {
                if (_hexColor == value)
                    return;
                _hexColor = value;
                if (value.StartsWith("#")) {
                    value = value.Substring(1);
                } else if (value.StartsWith("0x")) {
                    value = value.Substring(2);
                } else {
                    return;
                }
                if (value.Length != 6)
                    return;
                try {
                    color = new Color32(byte.Parse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber), 255);
                } catch {
                    Debug.LogError("bad color format");
                }

            }
        }

        [XmlAttribute]
        public float dash {
            get { return _dash; }
            // A line counts as continuous when dash or gap is zero; e.g. dash 4 with gap 0 draws
            // solid, dash 4 with gap 2 does not.
            set {
                _dash = value;
                isContinious = _dash*_gap == 0;
            }
        }

        [XmlAttribute]
        public float gap {
            get { return _gap; }
            set {
                _gap = value;
                isContinious = _dash*_gap == 0;
            }
        }
    }
}
