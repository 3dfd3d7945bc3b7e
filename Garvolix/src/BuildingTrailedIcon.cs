using UnityEngine;

/// <summary>
/// The trailed icon of a building received (a reward building flying to its construction panel
/// category); it shows the building's picture without an amount.
/// </summary>
public class BuildingTrailedIcon : TrailedIcon {
	public static new string Path = "Prefabs/BuildingTrailedIcon";

	public override void Init(GameResource resource, int newValue, int byValue, float delay, Vector2 startingViewportPosition, Vector3 endPosition) {
		base.Init(resource, newValue, byValue, delay, startingViewportPosition, endPosition);
		if (amountLabel != null) {
			amountLabel.gameObject.SetActive(false);
		}
	}
}
