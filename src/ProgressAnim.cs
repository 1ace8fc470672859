using UnityEngine;
using UnityEngine.UI;

public class ProgressAnim : MonoBehaviour {
  private Image image;

  // Use this for initialization
  void Awake()
  {
    image = GetComponent<Image>();
  }

  // Update is called once per frame
  void Update()
  {
    image.fillAmount -= Time.unscaledDeltaTime * (image.fillClockwise ? 2 : -2);
    // This relies on Image clamping fillAmount to 0 and 1, so the ends are hit exactly and the
    // direction flips.
    if (image.fillAmount == 0f || image.fillAmount == 1f)
    {
      image.fillClockwise = !image.fillClockwise;
    }
  }
}
