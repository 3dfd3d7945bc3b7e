/*
 * Holds editable day, hour, minute and second offsets and a device orientation, with no behavior
 * of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Debugger : MonoBehaviour {
  public int AddedDays;
  public int AddedHours;
  public int AddedMinutes;
  public int AddedSeconds;
  public DeviceOrientation Orientation = DeviceOrientation.LandscapeLeft;
}
