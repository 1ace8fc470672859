/*
 * Drives the camera in one of two modes, chosen each frame in Update: gliding toward a camera
 * target, or free flight from mouse and keyboard. Targets come either from a car the camera is
 * zoomed to, which also parents the camera to that car, or from a stack of pushed targets.
 * Assigning a non-null target raises isCamTargetInvalid, and arriving at the target clears it,
 * which hands control back to input. Post-render views are forwarded Unity's OnPostRender, which
 * Unity sends only when this component sits on a camera.
 */
using UnityEngine;

using System.Collections.Generic;

public class CameraMoveController : MonoBehaviour
{

	private CarCollider _zoomTo;

  private float mainSpeed = 10f; //regular speed
  private float shiftAdd = 25.0f; //multiplied by how long shift is held.  Basically running
  private float maxShift = 100.0f; //Maximum speed when holdin gshift
  private float camSens = 0.35f; //How sensitive it with mouse
  /// <summary>
  /// Start overwrites this with the real mouse position. After that, updateByInput stores the
  /// current position every frame it runs, so the next frame can take a delta.
  /// </summary>
  private Vector3 lastMouse = new Vector3(Screen.width / 2, Screen.height / 2, 0);
  /// <summary>
  /// Sprint multiplier. It grows by unscaled seconds while Shift is held, and halves on each move
  /// frame without Shift, but never drops below 1.
  /// </summary>
  private float totalRun = 1.0f;
  private float targetMovementSpeed = 2;

  /// <summary>
  /// Stack of pushed targets. The last entry is the fallback when zoom is cleared or when the
  /// current target is popped.
  /// </summary>
  private List<Model.CamTargetNode> camTargets = new List<Model.CamTargetNode>();

  /// <summary>
  /// Set true together with a non-null target and cleared once the camera reaches it; while it is
  /// true, Update ignores input.
  /// </summary>
  public bool isCamTargetInvalid;
  private Model.CamTargetNode _currentCamTarget;

  private List<IPostRenderView> postRenderViews = new List<IPostRenderView>();

  /// <summary>
  /// Parenting the camera to the car puts the target position and rotation in the car's local
  /// space, so the camera follows the car. Clearing zoom unparents the camera and falls back to the
  /// top of the stack, or to no target.
  /// </summary>
  public CarCollider zoomTo
  {
    set {
      if (_zoomTo == value)
      {
        return;
      }
      _zoomTo = value;
      if (_zoomTo != null)
      {
        transform.SetParent(value.transform);
        currentCamTarget = value.GetCamTarget();
      }
      else
      {
        transform.SetParent(null);
        currentCamTarget = camTargets.Count > 0 ? camTargets[camTargets.Count - 1] : null;
      }
      

    }
  }

  public Model.CamTargetNode currentCamTarget
  {
    get { return _currentCamTarget;}
    set {
      _currentCamTarget = value;
      // A null target clears the flag, so Update uses input instead of reading a missing target.
      isCamTargetInvalid = value != null;
    }
  }

  public void PushCamTarget(Model.CamTargetNode camTargetNode)
  {
    camTargets.Add(camTargetNode);
    // While the camera is zoomed to a car, the car's target keeps priority, and the pushed target
    // waits in the stack until zoom is cleared.
    if (_zoomTo == null)
    {
      currentCamTarget = camTargetNode;     
    }
  }

  public void PopCamTarget(Model.CamTargetNode camTargetNode)
  {
    camTargets.Remove(camTargetNode);
    // Popping a target that is not current only removes it from the stack. Popping the current one
    // falls back to the new top, or to no target when the stack is empty.
    if (camTargetNode == currentCamTarget)
    {
      if (camTargets.Count > 0)
      {
        currentCamTarget = camTargets[camTargets.Count - 1];
      }
      else
      {
        currentCamTarget = null;
      }
    }
  }
  
	public void AddPostRenderView(IPostRenderView postRenderView)
	{
		postRenderViews.Add(postRenderView);
	}

	public void RemovePostRenderView(IPostRenderView postRenderView)
	{
		postRenderViews.Remove(postRenderView);
	}

	void Start()
	{
		lastMouse = Input.mousePosition;
	}

	/// <summary>
	/// Each registered view gets its pass in the order the views were added.
	/// </summary>
	void OnPostRender()
	{
    if (postRenderViews.Count > 0)
    {
      foreach (var postRenderView in postRenderViews)
      {
        postRenderView.OnPostRender();
      }
    }
	}

	// Update is called once per frame
	void Update()
	{
    if (isCamTargetInvalid)
    {
      updateByCameraTarget();
    }
    else
    {
      updateByInput();
    }
	}

  void updateByCameraTarget()
  {
    // Each frame covers a fixed fraction of the remaining gap, 2 times the fixed step. With a 0.02
    // s fixed step that is 4% per frame, so the motion slows near the target.
    transform.localPosition = Vector3.Lerp(
      transform.localPosition,
      currentCamTarget.cameraPosition,
      targetMovementSpeed * Time.fixedDeltaTime
      );
    var newRotation = Quaternion.Euler(currentCamTarget.cameraRotation);
    transform.localRotation = Quaternion.Lerp(
      transform.localRotation,
      newRotation,
      targetMovementSpeed * Time.fixedDeltaTime);
    // Arrival needs both conditions: position within 0.5 units and rotation within 0.001 degrees.
    // Only then does input take over again.
    if (Vector3.Distance(transform.localPosition, currentCamTarget.cameraPosition) < 0.5f
        && Quaternion.Angle(transform.localRotation, newRotation) < 0.001f)
    {
      isCamTargetInvalid = false;
    }
  }

  void updateByInput()
  {
    // Right-drag rotates the camera. Vertical mouse movement becomes pitch, negated so that
    // dragging up looks up, and horizontal movement becomes yaw, each scaled by camSens. A 10 px
    // drag to the right adds 3.5 degrees of yaw.
    if (Input.GetMouseButton(1))
    {
      lastMouse = Input.mousePosition - lastMouse;
      lastMouse = new Vector3(-lastMouse.y * camSens, lastMouse.x * camSens, 0);
      lastMouse = new Vector3(transform.eulerAngles.x + lastMouse.x, transform.eulerAngles.y + lastMouse.y, 0);
      transform.eulerAngles = lastMouse;
    }
    // Recorded every frame, pressed or not, so a new drag starts from the current cursor position
    // instead of jumping by movement made while the button was up.
    lastMouse = Input.mousePosition;
    //Mouse  camera angle done.  

    //Keyboard commands
    Vector3 p = getDirection();
    if (p != Vector3.zero)
    {
      // Sprint speed is direction times totalRun times 25, with each axis clamped to 100 units per
      // second before frame time is applied. After 1 s of Shift, totalRun is 2 and W gives 50
      // units per second.
      if (Input.GetKey(KeyCode.LeftShift))
      {
        totalRun += Time.unscaledDeltaTime;
        p = p * totalRun * shiftAdd;
        p.x = Mathf.Clamp(p.x, -maxShift, maxShift);
        p.y = Mathf.Clamp(p.y, -maxShift, maxShift);
        p.z = Mathf.Clamp(p.z, -maxShift, maxShift);
      }
      else
      {
        totalRun = Mathf.Clamp(totalRun * 0.5f, 1f, 1000f);
        p = p * mainSpeed;
      }
      // Unscaled time keeps the camera moving when the game's time scale is slowed or set to zero.
      p = p * Time.unscaledDeltaTime;
      Vector3 newPosition = transform.position;
      // Translate works in the camera's local axes. Holding V restores the old height afterwards,
      // so movement stays on the horizontal plane.
      if (Input.GetKey(KeyCode.V))
      { //If player wants to move on X and Z axis only
        transform.Translate(p);
        newPosition.x = transform.position.x;
        newPosition.z = transform.position.z;
        transform.position = newPosition;
      }
      else
      {
        transform.Translate(p);
      }
    }
    float mouseScrollWheel = Input.GetAxis("Mouse ScrollWheel");
    if(mouseScrollWheel != 0)
    {
      // Moves 75 units per unit of wheel axis along the view direction, independent of frame time.
      transform.position += transform.forward * mouseScrollWheel * 75f;
    }
  }

  /// <summary>
  /// Adds up the pressed keys in local axes. Opposite keys cancel, and combined keys are not
  /// normalized, so W plus D gives a magnitude of about 1.41.
  /// </summary>
  private Vector3 getDirection()
	{
		Vector3 direction = Vector3.zero;
		if (Input.GetKey(KeyCode.W))
		{
			direction += new Vector3(0, 0, 1);
		}
		if (Input.GetKey(KeyCode.S))
		{
			direction += new Vector3(0, 0, -1);
		}
		if (Input.GetKey(KeyCode.A))
		{
			direction += new Vector3(-1, 0, 0);
		}
		if (Input.GetKey(KeyCode.D))
		{
			direction += new Vector3(1, 0, 0);
		}
		if (Input.GetKey(KeyCode.R))
		{
			direction += new Vector3(0, 1, 0);
		}
		if (Input.GetKey(KeyCode.F))
		{
			direction += new Vector3(0, -1, 0);
		}
		return direction;
	}

  public void resetRotation(Vector3 lookAt)
  {
    transform.LookAt(lookAt);
  }
}
