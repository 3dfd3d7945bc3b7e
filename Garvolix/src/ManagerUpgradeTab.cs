/*
 * A tab showing one manager's name, level and avatar, with one cell per manager perk profile,
 * sorted by id. Init stores the manager and the upgrade callback, builds the cells, and then
 * disables them and the fire button while an upgrade is running. A handler on the manager's
 * level-up event updates the level label, re-initializes every cell, re-checks upgradability and
 * plays the header animation. OnDestroy removes that handler.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class ManagerUpgradeTab : MonoBehaviour
{
	[SerializeField] private Text titleLabel;
	[SerializeField] private Text managerLevelLabel;
	[SerializeField] private SpineAvatar avatar;
	[SerializeField] private Button fireManagerButton;
	[SerializeField] private ManagerPerkUpgradeCell templateCell;
	[SerializeField] private Animator headerAnimator;
	
	private ManagerState managerState;
	private Action<ManagerPerkProfile> upgradeManagerAction;
	private readonly List<ManagerPerkUpgradeCell> cells = new List<ManagerPerkUpgradeCell>();

	public void Init(ManagerState manager, Action<ManagerPerkProfile> upgradeManager)
	{
		managerState = manager;
		upgradeManagerAction = upgradeManager;
		
		titleLabel.text = manager.Profile.Name;
		managerLevelLabel.text = manager.GetLevel().ToString();

		avatar.LoadManager(manager.Profile);
		avatar.AnimationIdle(true);
		
		InitCells();

		RefreshUpgradability();

		// Removing before adding keeps repeated Init calls on the same manager from stacking
		// duplicate handlers.
		manager.ManagerLevelUpgraded -= OnManagerUpgraded;
		manager.ManagerLevelUpgraded += OnManagerUpgraded;
	}

	private void OnManagerUpgraded()
	{
		managerLevelLabel.text = managerState.GetLevel().ToString();
		RefreshCells();
		RefreshUpgradability();
		headerAnimator.SetTrigger("Upgraded");
	}

	private void InitCells()
	{
		var perkProfiles = GameProfile.Instance.GetAllProfiles<ManagerPerkProfile>();
		perkProfiles.Sort((x, y) => x.ProfileId.CompareTo(y.ProfileId));
		foreach (var profile in cells)
		{
			Destroy(profile.gameObject);
		}
		cells.Clear();

		// The template is switched on only while duplicating, so the copies start active; it is
		// switched back off at the end.
		templateCell.gameObject.SetActive(true);
		
		foreach (ManagerPerkProfile perkProfile in perkProfiles)
		{
			var cell = templateCell.Duplicate();
			// This is a reference comparison. The perk currently being upgraded gets the
			// upgrade-state Init overload, and every other perk gets the profile overload.
			if (managerState.CurrentUpgrade != null && (object) managerState.CurrentUpgrade.Perk == (object) perkProfile)
			{
				cell.Init(managerState.CurrentUpgrade, managerState.GetLevelForPerk(perkProfile));
			}
			else
			{
				cell.Init(perkProfile, managerState.GetLevelForPerk(perkProfile));
			}
			
			cell.UpgradeManager = upgradeManagerAction;

			cells.Add(cell);
		}
		
		templateCell.gameObject.SetActive(false);
	}

	private void RefreshCells()
	{
		foreach (var cell in cells)
		{
			// Every cell is re-initialized through the profile overload, including a cell that
			// InitCells set up from the current upgrade.
			cell.Init(cell.perkProfile, managerState.GetLevelForPerk(cell.perkProfile));
		}
	}

	public void RefreshUpgradability()
	{
		// Only one upgrade runs at a time. Any running upgrade blocks all perk cells and the fire
		// button, which is also drawn greyscale.
		var isUpgradable = managerState.CurrentUpgrade == null;
		foreach (var cell in cells)
		{
			cell.SetUpgradable(isUpgradable);
		}

		fireManagerButton.interactable = isUpgradable;
		fireManagerButton.image.material = isUpgradable ? null : Utility.GreyscaleUIMaterial;
	}

	public void SetManagerVisibility(bool isVisible)
	{
		avatar.gameObject.SetActive(isVisible);
	}

	private void OnDestroy()
	{
		if (managerState != null)
		{
			managerState.ManagerLevelUpgraded -= OnManagerUpgraded;
		}
	}
}
