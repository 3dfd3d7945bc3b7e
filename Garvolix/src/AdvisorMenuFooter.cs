/*
 * Shows the current quest step: task text, generated reward, an in-progress or done mark, and a
 * walkthrough button. The button appears only for unfinished steps that have a guide named WT_
 * plus the action. Walkthrough uses the step stored by InitWithStep, so InitWithStep must run
 * first. It turns the step's ids into GuideParameters, resolving a collectible to its first
 * contract and a contract to its first building. Steps that use a tagged collectible to upgrade a
 * building get a search for a matching building. The guide starts unless the tutorial is running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

public class AdvisorMenuFooter : BaseUIElement
{
	#region Serialized Fields
	[SerializeField]
	Text taskText;

	[SerializeField]
	Animator walkthroughButton;

	[SerializeField]
	Animator shineAnimator;

	[SerializeField]
	GameObject reflectAnimator;

	[SerializeField]
	GameObject collectButton;

	[SerializeField]
	ResourceLayout rewardNode;

	[SerializeField]
	GameObject inProgressMark;

	[SerializeField]
	GameObject completedMark;

	[SerializeField]
	Animator animator;
	#endregion

	Quests.QuestStep currentStep;


	#region Initialization
	public void InitWithStep (Quests.ActiveQuestData data, int stepId, bool newQuest)
	{
		currentStep = data.Profile.Progression.Steps.GetByKey (stepId).Value;

		bool completed = data.IsActionCompleted (stepId);

		taskText.text = QuestManager.GetActionString (currentStep, data.IsRewardReady, data.ActionProgress (stepId), false);

		// The reward depends on the player's level and the city's resident count.
		var reward = data.Profile.Reward.Generate (GameState.Instance.PlayerState.Level, GameState.Instance.CityState.Residents);
		rewardNode.InitWithReward (reward);

		bool walkable = !completed && GuideManager.Instance.Get ("WT_" + currentStep.Action) != null;
		walkthroughButton.gameObject.SetActive (walkable);
		// The walkthrough animator runs only for a new quest, and the shine is told to stop for
		// old ones, but only while the shine object is active.
		walkthroughButton.enabled = newQuest;

		if (shineAnimator.gameObject.activeSelf) {
			shineAnimator.SetBool ("StopThis", newQuest == false);
		}

		reflectAnimator.SetActive (newQuest);
		collectButton.SetActive (false);

		inProgressMark.SetActive (completed == false);
		completedMark.SetActive (completed == true);
	}

	public void Walkthrough ()
	{
		SoundManager.Instance.PlaySoundEffect("go_button", false, 0, false);
		GuideParameters parameters = GuideParameters.Create (0);

		int profileId;
		// Resolves the id step by step. A collectible adds "collectible" and moves to its first
		// contract. A contract adds "contract" and moves to the first building that fulfils it. A
		// building adds "building", "levelObject" and its type. Extensions are handled on their
		// own.
		if (currentStep.TryGetInt ("profileId", out profileId)) {
			var profileType = GameProfile.Instance.TypeOfProfile (profileId);
			if (profileType == typeof(CollectibleProfile)) {
				parameters.Add ("collectible", (double)profileId);
				profileId = GameProfile.Instance.GetFirstContractForCollectible (profileId).ProfileId;
				profileType = typeof(ContractProfile);
			}
			if (profileType == typeof(ContractProfile)) {
				parameters.Add ("contract", (double)profileId);
				List<BuildingProfile> buildings = GameProfile.Instance.GetBuildingsForContract (profileId);
				profileId = buildings.First ().ProfileId;
				profileType = typeof(BuildingProfile);
			}
			if (profileType == typeof(BuildingProfile)) {
				parameters.Add ("building", (double)profileId);
				parameters.Add ("levelObject", (double)profileId);
				parameters.Add ("objectType", GameProfile.Instance.GetProfile<BuildingProfile> (profileId).Type.ToString ());
			}
			if (profileType == typeof(ExtensionProfile)) {
				parameters.Add ("extension", (double)profileId);
				parameters.Add ("levelObject", (double)profileId);
				parameters.Add ("objectType", GameProfile.Instance.GetProfile<ExtensionProfile> (profileId).Type.ToString ());
			}
		} else if (currentStep.TryGetInt ("buildingProfile", out profileId)) {
			parameters.Add ("building", (double)profileId);
			parameters.Add ("levelObject", (double)profileId);
			parameters.Add ("objectType", GameProfile.Instance.GetProfile<BuildingProfile> (profileId).Type.ToString ());
		}

		int objectTypeInt;
		// A raw objectType on the step fills "objectType" and "levelObject" only when the id chain
		// above left them unset. Upgrade actions also ask the guide to find an upgradeable
		// building.
		if (currentStep.TryGetInt ("objectType", out objectTypeInt)) {
			if (!parameters.ContainsKey("objectType"))
			{
				parameters.Add ("objectType", ((LevelObjectProfile.ObjectType)objectTypeInt).ToString ());
			}

			if (!parameters.ContainsKey("levelObject"))
			{
				parameters.Add ("levelObject", (LevelObjectProfile.ObjectType)objectTypeInt);
			}

			if (currentStep.Action == GameEvent.BuildingUpgraded || currentStep.Action == GameEvent.HaveBuildingUpgraded) {
				parameters.Add ("findUpgradeable", true);
			}
		} 

		// A finished-contract step with no type defaults to the Business type.
		if (!parameters.ContainsKey ("objectType") && currentStep.Action == GameEvent.ContractFinished) {
			parameters.Add ("objectType", LevelObjectProfile.ObjectType.Business.ToString ());
		}


		if (currentStep.Action == GameEvent.CollectibleUsed &&
			currentStep.Get<string>("reason", string.Empty) == "upgrade a building") {

			// Used only when the step names no collectible id, falling back to its tag.
			int collectibleId = currentStep.Get<int>("profileId", 0);
			if (collectibleId == 0)
			{
				string tag = currentStep.Get<string>("tag", string.Empty);
				if (!string.IsNullOrEmpty(tag))
				{
					List<CollectibleProfile> collectibles = GameProfile.Instance.GetCollectiblesWithTagsForLevel(GameState.Instance.PlayerState.Level, tag);
					if (collectibles.Count > 0)
					{
						// First, look at the amount of collectibles that the user has.
						// We can't remove a collectible unless we have at least 1
						List<long> upgradeableBuildingIds = GameState.Instance.LevelState.ListOfUpgradeableBuildings;
						List<ResidentialBuildingState> upgradeableBuildings = new List<ResidentialBuildingState>();
						foreach(var id in upgradeableBuildingIds)
						{
							upgradeableBuildings.Add(GameState.Instance.LevelState.GetLevelObject<ResidentialBuildingState>(id));
						}
						
						// First pass: for each tagged collectible the player owns, the first
						// upgradeable building whose upgrade costs use it becomes "objectId". The
						// ContainsKey checks make the first match final, and the break leaves only
						// the cost loop.
						foreach(var collectible in collectibles)
						{
							if (!parameters.ContainsKey("objectId"))
							{
								var amountOfCollectible = GameState.Instance.CityState.NumberOfCollectible(collectible.ProfileId);
								if (amountOfCollectible > 0)
								{
									// Next, see if there is an upgradeable building with some of these collectibles needed for an upgrade
									foreach(var building in upgradeableBuildings)
									{
										if (!parameters.ContainsKey("objectId"))
										{
											var upgradeCosts = building.GetAllUpgradeCosts();
											foreach(var cost in upgradeCosts)
											{
												if (cost.GetCollectibleAmount(collectible.ProfileId) > 0)
												{
													// We found a building that we can upgrade. Send to that building.
													parameters.Add("objectId", (double)building.ObjectId);
													break;
												}
											}
										}
									}
								}
							}
						}

						// Next look for a collectible that we may have in the city, but that is not
						// in our inventory, and send the user to build the building with this collectible
						if (!parameters.ContainsKey("objectId"))
						{
							foreach(var collectible in collectibles)
							{
								if (!parameters.ContainsKey("levelObject"))
								{
									// The first contract with any building wins, and its first
									// building fills "levelObject", "building" and "objectType".
									var contracts = GameProfile.Instance.GetAllContractsForCollectible(collectible.ProfileId);
									foreach(var contract in contracts)
									{
										if (!parameters.ContainsKey("levelObject"))
										{
											var buildings = GameProfile.Instance.GetBuildingsForContract(contract.ProfileId);
											if (buildings.Count > 0)
											{
												parameters.Add("levelObject", (double)buildings[0].ProfileId);
												parameters.Add("building", (double)buildings[0].ProfileId);
												parameters.Add("objectType", buildings[0].Type.ToString());
												break;
											}
										}
									}
								}
							}
						}

					}
				}
			}
		}

		// During the tutorial no guide starts, but WalkthroughTriggered is still raised.
		if (!GameState.Instance.TutorialState.IsInTutorial)
		{
			GuideManager.Instance.StartGuide(string.Format("WT_{0}", currentStep.Action), parameters);
		}

		EventManager.Instance.CallEvent(GameEvent.WalkthroughTriggered);
	}
	#endregion

	#region Reward Animations
	public Dictionary<GameResource, Vector2> GetViewportPositions ()
	{
		return rewardNode.GetViewportPositions ();
	}

	public void TearOff()
	{
		// Played by AdvisorMenu once a quest reward has been collected.
		animator.SetTrigger ("Tear");
	}
	#endregion
}
