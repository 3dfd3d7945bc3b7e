/*
 * Fills a contract tooltip with the player's stored amount of its first reward collectible,
 * optional reward tourists and experience, optional cost requirements, and the contract name.
 * Setup picks which sections show and should be called before Refresh. Refresh activates the
 * panel, and Reset hides it. Several optional references may be left unassigned and are
 * null-checked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContractsInfoTooltip : MonoBehaviour {
    [SerializeField]
    private Text storageAmount;
    [SerializeField]
    private Text touristsAmount;
    [SerializeField]
    private Text title;
    [SerializeField]
    private GameObject experienceNode;
    [SerializeField]
    private GameObject touristNode;
    [SerializeField]
    private Text experienceAmount;

    [SerializeField]
    private GameObject requirementsNode;
    [SerializeField]
    private ResourceLayout requirementsLayout;
    [SerializeField]
    private Text noRequirementsLabel;
    [SerializeField]
    private GameObject separatorLine;

    public ContractProfile Contract;

    private bool showRewards;
    private bool showRequirements;

    public void Setup(bool rewards, bool requirements) {
        showRequirements = requirements;
        showRewards = rewards;
    }

    public virtual void Refresh(BuildingState building, ContractProfile contract) {
        gameObject.SetActive(true);

        GameState gameState = GameState.Instance;

        // The stored amount is shown even when rewards are hidden.
        storageAmount.text = NanoText.ToThousandsString(gameState.CityState.GetCollectibleAmount(contract.Reward.GetFirstCollectible()));

        if (showRewards) {
            // Building buffs count only for a BusinessBuildingState; any other building passes
            // null.
            ResourceDictionary reward = contract.Reward.Generate(gameState.PlayerState.Level, gameState.PlayerState.IsUnlocked(Feature.Tourists), (building is BusinessBuildingState) ? ((BusinessBuildingState)building).BuffList : null);
            int tourists = reward.Tourists;
            // Each row's text is still written when its amount is 0, but the row is hidden.
            touristNode.SetActive(reward.Tourists > 0);
            touristsAmount.text = $"+{NanoText.ToThousandsString(tourists)}";

            experienceNode.SetActive(reward.Experience > 0);
            experienceAmount.text = $"+{NanoText.ToThousandsString(reward.Experience)}";
        } else {
            experienceNode.SetActive(false);
            touristNode.SetActive(false);
        }


        ResourceDictionary cost = contract.Cost.Generate();

        // An empty cost shows the no-requirements label in place of the requirements node.
        bool costsEmpty = cost.IsEmpty();
        if (noRequirementsLabel != null) {
            noRequirementsLabel.gameObject.SetActive(costsEmpty);
        }
        if (requirementsNode != null) {
            requirementsNode.SetActive(!costsEmpty);
        }
        if (!costsEmpty && requirementsLayout != null) {
            if (showRequirements) {
                requirementsLayout.gameObject.SetActive(true);
                // Compares the player's current resources against a newly generated cost.
                requirementsLayout.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), contract.Cost.Generate());
            } else {
                requirementsLayout.Clear();
                requirementsLayout.gameObject.SetActive(false);
            }
        }

        if (separatorLine != null) {
            // The separator appears only when both rewards and requirements are enabled.
            separatorLine.SetActive(showRequirements && showRewards);
        }

        title.text = contract.Name;

        Contract = contract;
    }

    public bool IsActive() {
        // Reads activeSelf, so this stays true even while a parent object is inactive.
        return this.gameObject.activeSelf;
    }

    public void Reset() {
        this.gameObject.SetActive(false);
    }
}
