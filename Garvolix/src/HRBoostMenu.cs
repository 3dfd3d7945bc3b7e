/*
 * A full-screen menu that lists every HR boost profile as a cell cloned from a hidden template.
 * Each cell shows either a buy offer or, when the player already has that boost, its running
 * countdown. Initialization registers for the boost-ended event and then builds the cells. When a
 * boost ends, only the cell with the matching profile is re-initialized, which returns it to its
 * buy state.
 */
using System.Collections.Generic;
using UnityEngine;

public class HRBoostMenu : BaseMenu, IEventListener
{
	[SerializeField] private HRBoostMenuCell templateCell;

	private List<EventSubscription> subs = new List<EventSubscription>();
	private List<HRBoostMenuCell> cells = new List<HRBoostMenuCell>();
	
	public override HUDState StateOfHUD
	{
		get { return HUDState.HideAll; }
	}

	public static HRBoostMenu Create()
	{
		return Load<HRBoostMenu>();
	}

	protected override void Initialize()
	{
		// The template stays inactive and is only the source for clones; Clone activates each
		// copy.
		templateCell.gameObject.SetActive(false);

		AddSubs();
		EventManager.Instance.Subscribe(this);

		Refresh();
		TriggerTutorial(Feature.HumanResourcesMenu, false);
	}

	protected void OnDestroy()
	{
		EventManager.Instance.Unsubscribe(this);
	}

	protected void Refresh()
	{
		// Old cells are destroyed before rebuilding, so calling Refresh again does not leave
		// duplicate rows.
		for (var i = 0; i < cells.Count; i++)
		{
			Destroy(cells[i].gameObject);
		}

		cells.Clear();

		var profiles = GameProfile.Instance.GetAllProfiles<HRBoostProfile>();

		for (var i = 0; i < profiles.Count; i++)
		{
			var cell = templateCell.Clone();
			RefreshCell(cell, profiles[i] as HRBoostProfile);
			cells.Add(cell);
		}
	}

	protected void AddSubs()
	{
		subs.Add(EventSubscription.Create(GameEvent.HRBoostEnded, OnBoostExpired, null));
	}

	public List<EventSubscription> GetSubscriptions()
	{
		return subs;
	}

	protected void OnBoostExpired(EventData data)
	{
		// The event payload carries the ended boost's profile id under "profileId"; if no cell
		// matches, nothing changes.
		var profileId = data.Get<int>("profileId");

		for (var i = 0; i < cells.Count; i++)
		{
			if (cells[i].profile.ProfileId == profileId)
			{
				RefreshCell(cells[i], cells[i].profile);

				return;
			}
		}
	}

	protected void RefreshCell(HRBoostMenuCell cell, HRBoostProfile profile)
	{
		var hrBoost = GameState.Instance.PlayerState.GetHRBoost(profile.ProfileId);
		
		if (hrBoost != null)
		{
			cell.Initialize(hrBoost);
		}
		else
		{
			// After a purchase the same cell runs through this method again, so it switches to the
			// active view once GetHRBoost returns a boost for the profile.
			cell.Initialize(profile, () => RefreshCell(cell, profile));
		}
	}
}
