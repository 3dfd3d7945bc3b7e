using UnityEngine;

/// <summary>
/// Watches the device orientation and reports a change between the two landscape orientations
/// (the ones that move a notch from one side to the other); portrait and flat readings are
/// ignored.
/// </summary>
public class DeviceOrientationReporter : MonoBehaviour {
	public delegate void OrientationChangedHandler(DeviceOrientation orientation);

	public static event OrientationChangedHandler OrientationChanged;

	/// <summary>
	/// The last landscape orientation seen (LandscapeLeft until another is seen).
	/// </summary>
	public DeviceOrientation LastRelevantOrientation = DeviceOrientation.LandscapeLeft;

	private void Update() {
		DeviceOrientation orientation = Input.deviceOrientation;
		if (orientation != DeviceOrientation.LandscapeLeft && orientation != DeviceOrientation.LandscapeRight) {
			return;
		}

		if (orientation != LastRelevantOrientation) {
			LastRelevantOrientation = orientation;
			if (OrientationChanged != null) {
				OrientationChanged(orientation);
			}
		}
	}
}
