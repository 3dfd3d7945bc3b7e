using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The footprint marker under a building being moved: green where the building may be placed,
/// red where it may not.
/// </summary>
public class EditIndicator : MonoBehaviour {
	public Color ValidColor = new Color(0.2f, 0.85f, 0.2f, 0.6f);
	public Color InvalidColor = new Color(0.9f, 0.15f, 0.15f, 0.6f);

	/// <summary>
	/// Tints every image of the marker after the validity of the current position.
	/// </summary>
	public void SetColor(bool positionValid) {
		Color color = positionValid ? ValidColor : InvalidColor;
		foreach (Image image in GetComponentsInChildren<Image>(true)) {
			image.color = color;
		}
	}
}
