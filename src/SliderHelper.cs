/*
 * Tracks whether a pointer is pressed on this UI element, from press until release.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class SliderHelper : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
{
  public bool isDown;

  public void OnPointerDown(PointerEventData eventData)
  {
    isDown = true;
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    isDown = false;
  }
}
