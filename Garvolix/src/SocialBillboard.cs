/*
 * Puts a social pin above a building; the checkmark shows the Facebook login state as of Create or
 * the last Refresh, and tapping the pin opens the friends social menu as the only menu.
 */
using UnityEngine;

public class SocialBillboard : BillboardBaseMenu
{
	private BuildingController building;
	[SerializeField]
	private GameObject checkmark;

	public static SocialBillboard Create(BuildingController _building)
	{
		SocialBillboard component = Load<SocialBillboard>();
		component.TrackedObject = _building.gameObject;
		component.Offset = _building.GetTopPosition();
		component.building = _building;
        component.Refresh();
		return component;
	}

	public void Refresh()
	{
		this.checkmark.SetActive(FacebookManager.IsLoggedIn);
	}

	public void OnPinClicked()
	{
		MenuManager.Instance.ShowMenu(SocialMenu.CreateForFriends(), MenuManager.MenuDisplayMode.Single);
	}

    public override void RefreshOffset()
    {
		Offset = building.GetTopPosition();
	}
}
