/*
 * Button handler that quits the application; the editor ignores Application.Quit.
 */
using UnityEngine;

public class SceneSwitch : MonoBehaviour
{

  public void onClickExit()
  {
    Application.Quit();
  }

}
