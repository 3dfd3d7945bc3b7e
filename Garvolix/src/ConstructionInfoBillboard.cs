/*
 * Billboard above a building being placed that shows its construction time and the reward it
 * grants at the player's level. PositionUpdated rebuilds that reward for a new grid position,
 * adding a population cell from the zoning effect there, and moves the billboard sideways.
 */
using UnityEngine;
using NanoUtils;
using UnityEngine.UI;

public class ConstructionInfoBillboard : BillboardBaseMenu {
  [SerializeField] private ResourceLayout rewardLayout;
  [SerializeField] private Text constructionTime;

  private LevelController levelController;
  private LevelObjectController levelObject;
  private PlayerState playerState;
  private int residents;

  public static ConstructionInfoBillboard Create(LevelObjectController loc, PlayerState ps) {
    var billboard = Load<ConstructionInfoBillboard>();

    billboard.levelObject = loc;
    billboard.TrackedObject = loc.gameObject;

    billboard.Offset = loc.GetTopPosition();
    billboard.levelController = LevelController.Instance;

    billboard.constructionTime.text = NanoTime.TimeToString((int)loc.Profile.Duration, true);

    billboard.playerState = ps;

    billboard.rewardLayout.InitWithReward(loc.Profile.Reward.Generate(ps.Level));

    return billboard;
  }

  public void PositionUpdated(Vector2 gridPosition, Vector2 targetSize) {
    rewardLayout.InitWithReward(levelObject.Profile.Reward.Generate(playerState.Level));

    // Only profiles with residents get a population cell; Parameters scales those residents by the
    // zoning effect computed for this grid position and size.
    if (levelObject.Profile.Residents > 0) {
      rewardLayout.AddCell(GameResource.Population, Parameters.Instance.CalculatePopulationForZoning(levelObject.Profile.Residents,
          levelController.CalculateZoningEffectForGridPosition(gridPosition, targetSize)));
    }

    // Keeps the current Y and takes X and Z from the new top position; RefreshOffset takes the
    // whole top position instead.
    Offset = levelObject.GetTopPosition().SetY(Offset.y);
  }

  public override void RefreshOffset() {
    Offset = levelObject.GetTopPosition();
  }

}
