using UnityEngine;

namespace Model
{
  /// <summary>
  /// One playback step, holding the positions of every trace at that moment.
  /// </summary>
  public class TimeStamp
  {
    public Position[] traces;
  }
}
