/*
 * Movement state for one object. isStatic fires isStaticChange only when its value actually
 * changes, so a listener such as Person must read the starting value itself.
 */
using UnityEngine;
using Model;

public class Movable : MonoBehaviour
{
	public float lastDistance;
	public int id;
	public int checkpointIndex = -1;
	public float startX;
	public float startZ;
	public float startAngle;
	public float dX;
	public float dZ;
	public float dAngle;

  private bool _isStatic = true;
  public NodeEvent<bool> isStaticChange = new NodeEvent<bool>();

  public bool isStatic
  {
    get { return _isStatic; }
    set {
      if (_isStatic == value)
      {
        return;
      }
      _isStatic = value;
      isStaticChange.Invoke(value);
    }
  }

  public bool isVisible;
}
