/*
 * Makes a car hoverable and clickable. Hover tints it magenta through its Selectable, and a click
 * outside the UI sets it as MainNodeView's selected unit. The car also builds the camera target
 * used when the camera zooms onto it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CarCollider : MonoBehaviour {
  private BoxCollider bCollider;
  private Selectable selectable;

  private bool _isSelected;

  public bool isSelected
  {
    get { return _isSelected; }
    set {
      if (_isSelected == value)
      {
        return;
      }
      _isSelected = value;
      // A selected car turns off its box collider, which stops its mouse events, and drops its
      // hover tint.
      bCollider.enabled = !value;
      if (_isSelected)
      {
        selectable.isSelected = false;
      }
    }
  }


  public Vector3 cameraPosition = new Vector3(0, 3, -7);
  public Vector3 cameraRotation = new Vector3(10f, 0, 0);

  // Use this for initialization
  void Awake()
  {
    bCollider = GetComponent<BoxCollider>();
    selectable = GetComponent<Selectable>();
    selectable.selColor = Color.magenta;
  }

  void OnMouseDown()
  {
    if (!EventSystem.current.IsPointerOverGameObject())
    {
      MainNodeView.instance.selectedUnit = this;
    }
  }

  void OnDisable()
  {
    if (MainNodeView.instance.selectedUnit == this)
    {
      MainNodeView.instance.selectedUnit = null;
    }
  }

  void OnMouseEnter()
  {
    if (isSelected) return;
    selectable.isSelected = true;
  }

  void OnMouseExit()
  {
    if (isSelected) return;
    selectable.isSelected = false;
  }
  

  public Model.CamTargetNode GetCamTarget()
  {
    // The camera is parented to the car, so its local offset is multiplied by the car's scale.
    // Dividing by scale x keeps the world offset: at scale 2, (0,3,-7) is stored as (0,1.5,-3.5).
    return new Model.CamTargetNode()
    {
      cameraPosition = cameraPosition / transform.localScale.x,
      cameraRotation = cameraRotation
    };
  }
}
