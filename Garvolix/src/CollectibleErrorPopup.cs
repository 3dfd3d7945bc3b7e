/*
 * Explains why a collectible cannot be produced yet and offers one button leading to the fix. Each
 * factory loads the popup, activates one of three layouts (missing building, unfinished
 * construction, too low a level) and sets the collectible icon. The layout method fills texts and
 * thumbnail and stores an onConfirm action that OnConfirmationClicked runs. Each action clears
 * open menus first and then uses the first entry of its list, so the lists passed in must not be
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectibleErrorPopup : BaseMenu {
	
	#region Inspector

	/// <summary>
	/// Serialized, so values set on the prefab replace these defaults.
	/// </summary>
	[SerializeField]
	private string ErrorMessage_ConstructionOngoing = "This building is currently under construction. Please wait for the construction to finish.";
	
	[SerializeField]
	private string ErrorMessage_ConstructionOpen = "Open this building first!";

	[SerializeField]
	private string ButtonText_Construction = "Open";

	[SerializeField]
	private string ErrorMessage_ControllerNotFound = "This building has not yet been built. Please build it first.";
	
	[SerializeField]
	private string ButtonText_Controller = "Build";

	[SerializeField]
	private string ErrorMessage_BuildingNotUpgraded = "This building has not been upgraded to a sufficient level to be able to produce this item. Please upgrade it further.";

	[SerializeField]
	private string ButtonText_Upgrade = "Upgrade";

	#endregion

	#region Components

	[Header("Components")]

	[SerializeField]
	private Text problemDescription;

	[SerializeField]
	private Text buildingName;

	[SerializeField]
	private Image collectibleImage;

	[SerializeField]
	private Button confirmButton;

	[SerializeField]
	private Text buttonText;

	#region Specific Errors

	[Header("Construction Error")]

	[SerializeField]
	private GameObject constructionNode;

	[SerializeField]
	private Image constructionThumbnail;

	[Header("Controller Error")]

	[SerializeField]
	private GameObject controllerNode;

	[SerializeField]
	private Image controllerThumbnail;

	[Header("Upgrade Error")]

	[SerializeField]
	private GameObject upgradeNode;

	[SerializeField]
	private Text lowerLevel;

	[SerializeField]
	private Text higherLevel;

	[SerializeField]
	private Image upgradeThumbnail;

	#endregion

	#endregion

	/// <summary>
	/// Set by exactly one Activate method per popup; while null, confirming does nothing.
	/// </summary>
	private System.Action onConfirm;

	public static CollectibleErrorPopup CreateForInvalidController(List<BuildingProfile> buildings, int collectibleId) {
		CollectibleErrorPopup popup = Load<CollectibleErrorPopup>();
		popup.ActivateControllerInvalidity(buildings);
		popup.collectibleImage.sprite = IconUtility.Collectible(collectibleId);

		return popup;
	}

	public static CollectibleErrorPopup CreateForInvalidConstruction(List<BuildingController> buildings, int collectibleId) {
		CollectibleErrorPopup popup = Load<CollectibleErrorPopup>();
		popup.ActivateConstructionInvalidity(buildings);
		popup.collectibleImage.sprite = IconUtility.Collectible(collectibleId);

		return popup;
	}

	public static CollectibleErrorPopup CreateForInvalidUpgrade(List<BuildingController> buildings, List<Profile> contracts, int collectibleId) {
		CollectibleErrorPopup popup = Load<CollectibleErrorPopup>();
		popup.ActivateUpgradeInvalidity(buildings, contracts, collectibleId);
		popup.collectibleImage.sprite = IconUtility.Collectible(collectibleId);

		return popup;
	}

	public void OnConfirmationClicked() {
		if (onConfirm != null) {
			onConfirm();
		}
	}

	/// <summary>
	/// Only the first building profile is shown and used.
	/// </summary>
	protected void ActivateControllerInvalidity(List<BuildingProfile> buildingsForContracts) {
		problemDescription.text = ErrorMessage_ControllerNotFound;
		buildingName.text = buildingsForContracts[0].Name;
		
		controllerNode.SetActive(true);
		controllerThumbnail.sprite = IconUtility.Building(buildingsForContracts[0].ProfileId);

		buttonText.text = ButtonText_Controller;
		onConfirm = delegate {
			MenuManager.Instance.ClearMenus();

			// The construction menu opens instantly, and a one-off MenuOpened subscription forces
			// this building's tooltip 0.3 seconds after the next menu opens, provided the top menu
			// is then a ConstructionMenu.
			ConstructionMenu cm = ConstructionMenu.CreateOnBuilding(buildingsForContracts[0]);
			MenuManager.Instance.ShowMenu(cm, MenuManager.MenuDisplayMode.Instant);

			EventSubscription sub = EventSubscription.Create(GameEvent.MenuOpened, data => {
				ConstructionMenu menu = MenuManager.Instance.TopMenu as ConstructionMenu;
				if (menu != null) {
					menu.ExecuteAfterSeconds(() => {
						menu.ForceShowTooltip(buildingsForContracts[0].ProfileId);
					}, 0.3f);
				}
			});

			EventManager.Instance.Subscribe(sub, oneOff: true);
		};
	}

	protected void ActivateConstructionInvalidity(List<BuildingController> filteringConstructions) {
		problemDescription.text = ErrorMessage_ConstructionOngoing;
		buildingName.text = filteringConstructions[0].State.Profile.Name;

		constructionNode.SetActive(true);
		constructionThumbnail.sprite = IconUtility.Building(filteringConstructions[0].Profile.ProfileId);

		buttonText.text = ButtonText_Construction;
		onConfirm = delegate {
			MenuManager.Instance.ClearMenus();
			// The camera focuses on the first construction, and once it arrives a billboard above
			// the building tells the player to open it.
			CamCinematicController.Instance.FocusOnBuilding(filteringConstructions[0], false, false, 1, () => {
				FloatingTextBillboard.CreateAsBillboard(ErrorMessage_ConstructionOpen, filteringConstructions[0].gameObject, filteringConstructions[0].GetTopPosition());
			}, 0.6f);
		};
	}

	protected void ActivateUpgradeInvalidity(List<BuildingController> filteringUpgrades, List<Profile> contracts, int collectibleId) {
		// The first building is read as a BusinessBuildingController, since its contracts and
		// per-contract levels are needed below.
		BusinessBuildingController controller = filteringUpgrades[0] as BusinessBuildingController;
		Profile contract = contracts[0];

		// With several contracts, the first one the building already holds is chosen; with one
		// contract or no match, the first contract is used.
		if (contracts.Count > 1) {
			List<int> currentContracts = controller.State.GetAllContracts();
			for (int i = 0; i < contracts.Count; i++) {
				if (currentContracts.Contains(contracts[i].ProfileId)) {
					contract = contracts[i];
					break;
				}
			}
		}

		problemDescription.text = ErrorMessage_BuildingNotUpgraded;
		buildingName.text = controller.Profile.Name;

		upgradeNode.SetActive(true);
		// Shows the building's current level beside the level its profile requires for the chosen
		// contract.
		lowerLevel.text = controller.State.Level.ToString();
		higherLevel.text = controller.Profile.GetLevelForContract(contract.ProfileId).ToString();
		upgradeThumbnail.sprite = IconUtility.Building(controller.Profile.ProfileId);

		buttonText.text = ButtonText_Upgrade;
		onConfirm = delegate {
			MenuManager.Instance.ClearMenus();
			// Tapping the building opens its menu; the one-off MenuOpened handler then marks the
			// collectible there if that menu is an ICollectibleGenerator.
			filteringUpgrades[0].OnTap();

			EventSubscription sub = EventSubscription.Create(GameEvent.MenuOpened, data => {
				ICollectibleGenerator generator = MenuManager.Instance.TopMenu as ICollectibleGenerator;
				if (generator != null) {
					generator.MarkCollectible(collectibleId);
				}
			});

			EventManager.Instance.Subscribe(sub, oneOff: true);
		};
	}
}
