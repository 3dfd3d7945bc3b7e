using UnityEngine;

/// <summary>
/// On a collectible's cell: a tap shows where the collectible can be found (the resource info
/// tooltip). Disabled on cells that need nothing more.
/// </summary>
public class FindCollectibleButton : MonoBehaviour {
	[HideInInspector]
	public int CollectibleID;

	public void OnClick() {
		if (!enabled || CollectibleID == 0) {
			return;
		}

		ResourceInfoTooltip.Create(transform as RectTransform, CollectibleID);
	}
}
