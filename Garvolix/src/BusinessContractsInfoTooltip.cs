/*
 * Fills a contract tooltip after the base class's refresh, choosing between a layout with
 * requirements and one without, depending on whether the generated cost is empty. For contracts
 * with no cost, it shows the reward's tourist and experience gains and hides each row when its
 * amount is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class BusinessContractsInfoTooltip : ContractsInfoTooltip {
    [SerializeField] private GameObject layoutWithRequirements;
    [SerializeField] private GameObject layoutWithoutRequirements;
    
    [SerializeField] private GameObject noReqExperienceNode;
    [SerializeField] private Text noReqExperienceAmount;

    [SerializeField] private GameObject noReqTouristNode;
    [SerializeField] private Text noReqTouristAmount;

    public override void Refresh(BuildingState building, ContractProfile contract) {
        base.Refresh(building, contract);

        GameState gs = GameState.Instance;
        // The reward depends on player level and the tourist unlock, plus the building's buff list
        // only for business buildings; other buildings pass null.
        ResourceDictionary reward = contract.Reward.Generate(gs.PlayerState.Level, gs.PlayerState.IsUnlocked(Feature.Tourists), building is BusinessBuildingState ? ((BusinessBuildingState)building).BuffList : null);
        bool costIsEmpty = contract.Cost.Generate().IsEmpty();

        layoutWithRequirements.SetActive(!costIsEmpty);
        layoutWithoutRequirements.SetActive(costIsEmpty);

        if(costIsEmpty) {
            int amount;
            amount = reward.Tourists;
            // Each null check lets a prefab leave out that node or label.
            if (noReqTouristNode != null)
            {
                noReqTouristNode.SetActive(reward.Tourists > 0);
            }
            if(noReqTouristAmount != null)
            {
                // The amount is shown with a leading plus sign and formatted by ToThousandsString.
                noReqTouristAmount.text = string.Format("+{0}", NanoText.ToThousandsString(amount));
            }

            amount = reward.Experience;
            if (noReqExperienceNode != null)
            {
                noReqExperienceNode.SetActive(reward.Experience > 0);
            }
            if (noReqExperienceAmount != null)
            {
                noReqExperienceAmount.text = string.Format("+{0}", NanoText.ToThousandsString(amount));
            }
        }
    }
}
