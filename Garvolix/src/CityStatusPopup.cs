/*
 * Announces a newly reached city status with its name, icon and a sound, and lists the buildings
 * it unlocks. SetupBuildings picks root building profiles whose requirement holds a
 * CityStatusCondition for this status, then clones a template cell for each.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CityStatusPopup : BaseMenu {
	private CityStatusProfile status;
	
	#region Components

	[SerializeField]
	private Text cityStatusLabel;

	[SerializeField]
	private Image cityStatusImage;

	[SerializeField]
	private Image templateBuildingImage;

	[SerializeField]
	private Transform templateBuilding;

	[SerializeField]
	private GameObject unlockObject;

	#endregion
	
	public static CityStatusPopup Create(CityStatusProfile status) {
		CityStatusPopup popup = Load<CityStatusPopup>();
		popup.status = status;

		return popup;
	}

	protected override void Initialize() {

		cityStatusLabel.text = status.Name.ToUpper();
		cityStatusImage.sprite = IconUtility.IconForCityStatus(status.ProfileId);

		SetupBuildings();

		SoundManager.Instance.PlaySoundEffect("new_city_status");
	}

	protected void SetupBuildings() {
		List<BuildingProfile> buildings = new List<BuildingProfile>();
		List<Profile> allBuildings = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

		foreach (BuildingProfile profile in allBuildings) {
			if (profile.IsRoot) {
				CityStatusCondition condition = profile.Requirement.GetConditionByType<CityStatusCondition>();
                
				if (condition != null &&
                    condition.profileId == status.ProfileId) {

					buildings.Add(profile);
				}
			}
		}

		// The unlock section shows only when at least one building matched.
		unlockObject.SetActive(buildings.Count > 0);

		// The template is active while cloning so every copy starts active, and hidden afterwards.
		templateBuilding.gameObject.SetActive(true);

		for (int i = 0; i < buildings.Count; i++) {
			CreateNewBuildingCell(buildings[i]);
		}

		templateBuilding.gameObject.SetActive(false);
	}

	protected void CreateNewBuildingCell(BuildingProfile building) {
		// The sprite goes on the template before cloning so the copy carries it; the template
		// keeps the last one set.
		templateBuildingImage.sprite = IconUtility.Building(building.ProfileId);
		Transform buildingItem = Instantiate(templateBuilding);

		buildingItem.SetParent(templateBuilding.parent, false);
	}
}
