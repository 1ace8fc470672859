/*
 * A camera target node. When it is selected, its serialized position and camera pose are turned
 * into vectors, and each change of selection pushes it onto or pops it from the main camera's
 * CameraMoveController.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Model {
  public class CamTargetNode : Node {
    [XmlIgnore]
    public bool isVectorsInitiated = false;

    [XmlIgnore]
    public Vector3 position;

    [XmlIgnore]
    public Vector3 cameraPosition;

    [XmlIgnore]
    public Vector3 cameraRotation;

    [XmlAttribute]
    public float endTime;

    [XmlAttribute("cameraX")]
    public float cameraX;

    [XmlAttribute("cameraY")]
    public float cameraY;

    [XmlAttribute("cameraZ")]
    public float cameraZ;

    [XmlAttribute("cameraRotationX")]
    public float cameraRotationX;

    [XmlAttribute("cameraRotationY")]
    public float cameraRotationY;

    [XmlAttribute("cameraRotationZ")]
    public float cameraRotationZ;

    public CamTargetNode() {
      noView = true;
    }

    [XmlAttribute]
    public override bool isSelected {
      get {
        return base.isSelected;
      }
      set {
        // Returning on an unchanged value means that repeated sets of the same value push or pop
        // nothing more.
        if (_isSelected == value) return;
        base.isSelected = value;
        if (value) {
          // The vectors are rebuilt from x, y, z and the camera attributes while
          // isVectorsInitiated is false.
          if (!isVectorsInitiated) {
            position = new Vector3(x, y, z);
            cameraPosition = new Vector3(cameraX, cameraY, cameraZ);
            cameraRotation = new Vector3(cameraRotationX, cameraRotationY, cameraRotationZ);
          }
          Camera.main.GetComponent<CameraMoveController>().PushCamTarget(this);
        } else {
          Camera.main.GetComponent<CameraMoveController>().PopCamTarget(this);
        }
      }
    }


  }
}
