/*
 * Tapping this building always opens the feature-lock popup for Coop.
 */
using UnityEngine;

public class ParliamentBuildingController : StaticCityBuildingController
{
	protected override void HandleTap()
	{
		MenuManager.Instance.ShowMenu(FeatureLockPopup.Create(Feature.Coop), MenuManager.MenuDisplayMode.Single);
	}
}
