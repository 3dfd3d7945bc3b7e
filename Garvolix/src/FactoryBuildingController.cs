/*
 * Opens the factory contracts menu on tap once the Contracts feature is unlocked. Normal taps also
 * require AllRewardItemsCollected, while tutorial and virtual taps open the menu without that
 * check, and the building does not open itself when construction ends.
 */
using System;

public class FactoryBuildingController : BusinessBuildingController
{
    protected override bool ShouldOpenAfterConstruction { get { return false; } }

    protected override void HandleTap()
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts) && AllRewardItemsCollected)
        {
            MenuManager.Instance.ShowMenu(FactoryContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
    }

    protected override void HandleTutorialTap()
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts))
        {
            MenuManager.Instance.ShowMenu(FactoryContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
    }

    protected override void HandleVirtualTap()
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts))
        {
            MenuManager.Instance.ShowMenu(FactoryContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
    }
}
