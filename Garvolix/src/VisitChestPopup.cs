/*
 * Popup that hides the HUD and lays out the visit chest reward from PlayerVisitState.
 * DisplayReward reveals every cell icon. Collect asks StateManager to collect, then animates the
 * reward from the layout positions when one was actually collected, and closes the menu.
 */
using UnityEngine;

public class VisitChestPopup : BaseMenu {
    [SerializeField]
    private ResourceLayout rewardLayout;

    public override HUDState StateOfHUD {
        get { return HUDState.HideAll; }
    }

    public static VisitChestPopup Create() {
        return Load<VisitChestPopup>();
    }

    protected override void Initialize() {
        rewardLayout.InitWithReward(GameState.Instance.PlayerVisitState.GetReward());
    }

    public void DisplayReward() {
        var layoutCells = rewardLayout.Cells;
        foreach(var cell in layoutCells) {
            cell.Value.Icon.gameObject.SetActive(true);
        }
    }

    public void Collect() {
        ResourceDictionary rewardActuallyCollected;
        StateManager.Instance.CollectVisitChestReward(out rewardActuallyCollected);
        if (rewardActuallyCollected != null) {
            AnimationData.Create(rewardActuallyCollected, rewardLayout.GetViewportPositions()).Play();
        }
        
        ExitMenu();
    }
}
