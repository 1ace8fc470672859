/*
 * Highlights an object by recolouring the materials of its mesh and skinned mesh renderers. Start
 * collects the distinct materials and stores their colours. isSelected paints the materials with
 * selColor or restores them, and a non-white tintColor replaces the stored colours as the resting
 * colour. CalculateViewportParams separately converts the selection centre and radius into a
 * screen-space circle for the main camera.
 */
using UnityEngine;

using System.Collections;

using Model;

public class Selectable : MonoBehaviour  {

  protected Camera cam;
  public float selectionScale = 1.8f;

  public Vector3 selectionCenter;
  public float selectionRadius;

  private bool _isSelected;

  public bool isSelected
  {
    get { return _isSelected; }
    set
    {
      if (_isSelected == value)
      {
        return;
      }
      _isSelected = value;
      if (value)
      {
        Tint(selColor);
      }
      else
      {
        Untint();
      }
    }
  }

  private Color[] srcColors;
  //View not model! We need it to detemine child materials
  private System.Collections.ArrayList mats;

  private Model.LineParams mSelParams;

  public Model.LineParams selParams
  {
    get { return mSelParams;}
    set {
      if (mSelParams == value)
      {
        return;
      }
      mSelParams = value;
      selColor = mSelParams.color;
    }
  }

  public Color selColor;

  public Model.LineParams[] multiSelParams;

  private int mCurrentDrawIndex;

  public bool isViewportParamsCalculated;

  public float currentRadius;
  public Vector3 currentCenter;
  public bool isOutsideViewport;
  public bool isRadiusToLarge;

  /// <summary>
  /// White means no tint. Any other colour replaces the original material colours while the object
  /// is not selected.
  /// </summary>
  private Color _tintColor = Color.white;

  public Color tintColor
  {
    get { return _tintColor; }
    set {
      if (_tintColor.Equals(value))
      {
        return;
      }
      _tintColor = value;
      // A non-white tint is painted at once, even over a selection. Going back to white shows the
      // selection colour or the original colours.
      if (_tintColor != Color.white)
      {
        Tint(_tintColor);
        return;
      }
      else
      {
        if (_isSelected)
        {
          Tint(selColor);
        }
        else
        {
          Untint();
        }
      }
    }
  }

  public int currentDrawIndex
  {
    get { return mCurrentDrawIndex; }
    set {
      if (mCurrentDrawIndex == value)
      {
        return;
      }
      mCurrentDrawIndex = value;
      // An index within multiSelParams switches selParams to that entry; any other index is only
      // stored.
      if (multiSelParams != null && mCurrentDrawIndex < multiSelParams.Length)
      {
        selParams = multiSelParams[value];
        selColor = Color.white;
      }
    }
  }

  public void CalculateViewportParams()
  {
    Vector3 absoluteSelectionCenter;
    // The centre offset is rotated with the object only when the offset has a horizontal part and
    // the object is rotated. A purely vertical offset is added unchanged.
    if ((selectionCenter.x != 0 || selectionCenter.z != 0)
      && transform.localRotation.eulerAngles != Vector3.zero)
    {
      absoluteSelectionCenter = transform.position + transform.rotation * selectionCenter;
    }
    else
    {
      absoluteSelectionCenter = transform.position + selectionCenter;
    }
    currentCenter = cam.WorldToScreenPoint(absoluteSelectionCenter);
    // A negative screen z means the point is behind the camera.
    isOutsideViewport = currentCenter.z < 0;
    // The radius is measured on screen by moving the centre sideways, perpendicular to both world
    // up and the camera-to-object line. With no selectionRadius, the offset is the centre's length
    // times selectionScale, so a centre of (0,1,0) gives 1.8.
    currentRadius = Vector3.Distance(
      currentCenter,
      cam.WorldToScreenPoint(absoluteSelectionCenter + Vector3.Cross(cam.transform.position - transform.position, Vector3.up).normalized * (selectionRadius != 0 ? selectionRadius : selectionCenter.magnitude * selectionScale ))
    );
    isRadiusToLarge = currentRadius > Mathf.Max(Screen.width, Screen.height);
    isViewportParamsCalculated = true;
  }

  public virtual void Tint(Color color) {
    if (mats != null) {
      foreach (Material mat in mats) {
        mat.color = color;
      }
    }
  }

  public virtual void Untint() {
    int i = 0;
    if (mats != null) {
      if (_tintColor == Color.white)
      {
        foreach (Material mat in mats)
        {
          // srcColors was filled in the same order as mats, so the running index pairs each
          // material with its own original colour.
          mat.color = srcColors[i++];
        }
      }
      else
      {
        foreach (Material mat in mats)
        {
          mat.color = _tintColor;
        }
      }
    }
  }

  public void Reset()
  {
    isSelected = false;
    isViewportParamsCalculated = false;
    currentDrawIndex = 0;
  }

  public virtual void Start() {
    // Viewport calculations use this camera, so they need Start to have run first.
    cam = Camera.main;
    selColor = selParams != null ? selParams.color : Color.red;
    MeshRenderer[] children = GetComponentsInChildren<MeshRenderer>();
    SkinnedMeshRenderer[] skinChildren = GetComponentsInChildren<SkinnedMeshRenderer>();
    mats = new System.Collections.ArrayList();
    foreach (MeshRenderer child in children) {
      // Renderer.materials gives this renderer its own material instances, so recolouring does not
      // change shared assets. IndexOf skips a material already listed.
      foreach (Material mat in child.materials) {
        if (mats.IndexOf(mat) == -1) {
          mats.Add(mat);
        }
      }
    }
    foreach (SkinnedMeshRenderer child in skinChildren) {
      foreach (Material mat in child.materials) {
        if (mats.IndexOf(mat) == -1) {
          mats.Add(mat);
        }
      }
    }
    srcColors = new Color[mats.Count];
    int j = 0;
    foreach (Material mat in mats) {
      srcColors[j++] = mat.color;
    }
  }
}
