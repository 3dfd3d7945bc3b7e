/*
 * Announces an unlocked building profile with its icon and name. Its show-me button closes the
 * popup and then instantly opens the construction menu for that same building profile.
 */
using DG.Tweening;
using MsgPack;
using MsgPack.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class BusinessDecoPopup : BaseMenu
{
	[SerializeField]
	private Image buildingImage;

	[SerializeField]
	private Text headerText;

	private BuildingProfile building;

	public static BusinessDecoPopup Create(BuildingProfile profile)
	{
		BusinessDecoPopup businessDecoPopup = Load<BusinessDecoPopup>();
		businessDecoPopup.buildingImage.sprite = IconUtility.Building(profile.ProfileId);
		businessDecoPopup.building = profile;
		businessDecoPopup.headerText.text = profile.Name + " unlocked";
		return businessDecoPopup;
	}

	public void Button_ShowMe()
	{
		ExitMenu();
		MenuManager.Instance.ShowMenu(ConstructionMenu.CreateOnBuilding(building), MenuManager.MenuDisplayMode.Instant);
	}
}
