/*
 * Controls residential buildings whose construction can end unpaid. When the profile has an
 * opening cost, collection waits until the building is paid, and a buildable billboard is shown
 * while the building is powered. A tap opens the build menu or the upgrade menu depending on which
 * billboard is present, otherwise it runs the base behaviour. The class also swaps moodlet
 * billboards, schedules delayed resource and population animations on opening, and runs an
 * editing-time zoning bar whose height and colour follow the zoning bonus; FinishEditing destroys
 * it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ResidentialBuildingController : BuildingController
{
	public ObjectMap ZoningBarPrefab;

	/// <summary>
	/// Created lazily by AddZoningBar and kept between uses until DestroyZoningBar.
	/// </summary>
	private ObjectMap zoningBar;

	/// <summary>
	/// Baseline percentage that SetZoningBarLevel adds to each bonus.
	/// </summary>
	private int defaultBarState;

	/// <summary>
	/// Alpha 0, so an empty bar is invisible; the level colours use alpha 153.
	/// </summary>
	private readonly Color zeroColor = new Color32(201, 132, 36, 0);

	private readonly Color levelOneColor = new Color32(201, 132, 36, 153);

	private readonly Color levelTwoColor = new Color32(215, 198, 36, 153);

	private readonly Color levelThreeColor = new Color32(86, 181, 57, 153);

	protected override void HandleTap()
	{
		// Refreshing first means the billboard checks below reflect the current power and payment
		// state.
		this.RefreshBillboard();
		if (!this.DisplayMessageIfDisconnected(true))
		{
			if (this.GetBillboard<BuildableBillboard>() != null)
			{
				MenuManager.Instance.ShowMenu(ResidentialBuildMenu.Create(this), MenuManager.MenuDisplayMode.Single);
			}
			else
			{
				if (this.GetBillboard<UpgradeableBillboard>() != null)
				{
					MenuManager.Instance.ShowMenu(ResidentialUpgradeMenu.Create(this), MenuManager.MenuDisplayMode.Single);
				}
				else
				{
					base.HandleTap();
				}
			}
		}
	}

	protected override void OnConstructionCollected()
	{
		base.OnConstructionCollected();
		GameController.Instance.CityManager.RefreshUpgradeablesWithDelay();
	}

	public override void FinishEditing()
	{
		base.FinishEditing();
		this.DestroyZoningBar();
	}

	/// <summary>
	/// With no moodlet, both billboards close. A satisfied moodlet swaps in the reward billboard,
	/// an unsatisfied one swaps in the moodlet billboard. isAdd is passed inverted to
	/// MoodletBillboard.Create.
	/// </summary>
	public void RefreshMoodletBillboard(bool isAdd = false)
	{
		MoodletRewardBillboard billboard = this.GetBillboard<MoodletRewardBillboard>();
		MoodletBillboard billboard2 = this.GetBillboard<MoodletBillboard>();
		if (this.State.Moodlet == null)
		{
			if (billboard2 != null)
			{
				billboard2.Close();
			}
			if (billboard != null)
			{
				billboard.Close();
			}
		}
		else
		{
			bool isSatisfied = this.State.Moodlet.IsSatisfied;
			if (isSatisfied)
			{
				if (billboard == null)
				{
					MenuManager.Instance.BillboardManager.AddBillboardMenu(MoodletRewardBillboard.Create(this), 0f);
				}
				if (billboard2 != null)
				{
					billboard2.Close();
				}
			}
			else
			{
				if (billboard != null)
				{
					billboard.Close();
				}
				if (billboard2 == null)
				{
					MenuManager.Instance.BillboardManager.AddBillboardMenu(MoodletBillboard.Create(this, !isAdd), 0f);
				}
			}
		}
	}

	public void PlayConstructionResourcesCollectionAnimationUponOpening(UpgradeProfile currentUpgrade, ResourceDictionary reward)
	{
		Dictionary<GameResource, int> resourceMap = reward.GetResourceMap();
		// Resources fly out after a 2-second delay. If State is gone by then, they start from the
		// viewport centre.
		AnimationData.PlayDelayed(() => (this.State != null) ? AnimationData.Create((Vector2)Camera.main.WorldToViewportPoint(LevelController.Instance.Grid.GetCentralPosition(this.State.PositionOnGrid, this.State.SizeOnGrid)), resourceMap, false) : AnimationData.Create(Vector2.one * 0.5f, resourceMap, false), 2f);
		// The second-to-last passed upgrade is taken as the previous level. With one or no passed
		// upgrades the previous resident count is 0.
		int previousResidents = (this.State.PassedUpgrades.Count > 1) ? GameProfile.Instance.GetProfile<UpgradeProfile>(this.State.PassedUpgrades[this.State.PassedUpgrades.Count - 2]).Residents : 0;
		// Only the zoning-adjusted increase is animated, for example 40 new against 25 old gives
		// 15 if zoning leaves both unchanged.
		int addedResidents = Parameters.Instance.CalculatePopulationForZoning(currentUpgrade.Residents, this.State.ZoningEffect) - Parameters.Instance.CalculatePopulationForZoning(previousResidents, this.State.ZoningEffect);
		if (addedResidents > 0 && this.State.IsPowered)
		{
			Dictionary<GameResource, int> residentMap = new Dictionary<GameResource, int>
			{
				{
					GameResource.Population,
					addedResidents
				}
			};
			AnimationData.PlayDelayed(() => (this.State != null) ? AnimationData.Create((Vector2)Camera.main.WorldToViewportPoint(LevelController.Instance.Grid.GetCentralPosition(this.State.PositionOnGrid, this.State.SizeOnGrid)), residentMap, false) : AnimationData.Create(Vector2.one * 0.5f, residentMap, false), 10f);
		}
	}

	protected override void InitStateStarted()
	{
		base.InitStateStarted();
		this.RefreshBillboard();
		if (this.constructionAnimation != null)
		{
			this.constructionAnimation.ResumeAnimations();
		}
	}

	protected override void InitStateEnded()
	{
		// An unpaid building shows the in-progress construction animation frozen, together with
		// the buildable billboard.
		if (!this.IsReadyForCollection)
		{
			if (this.constructionAnimation == null)
			{
				this.ShowUpgradingAnimation(this.State.Construction.ProgressAnimation);
				this.constructionAnimation.PauseAnimations();
			}
			this.RefreshBillboard();
		}
	}

	public override void ConstructionHasEnded()
	{
		// A paid building, or one with no opening cost, is collected at once instead of waiting
		// for a tap.
		bool isReadyForCollection = this.IsReadyForCollection;
		if (isReadyForCollection)
		{
			this.CollectConstruction();
		}
		else
		{
			if (this.constructionAnimation != null)
			{
				this.constructionAnimation.PauseAnimations();
			}
			this.RefreshBillboard();
		}
	}

	protected override void CollectConstruction()
	{
		// An unpaid building opens the build menu so the opening cost can be paid.
		bool isReadyForCollection = this.IsReadyForCollection;
		if (isReadyForCollection)
		{
			base.CollectConstruction();
		}
		else
		{
			if (!this.DisplayMessageIfDisconnected(true))
			{
				MenuManager.Instance.ShowMenu(ResidentialBuildMenu.Create(this), MenuManager.MenuDisplayMode.Single);
			}
		}
	}

	public bool IsReadyForCollection
	{
		get
		{
			return !this.Profile.HasOpeningCost || this.State.IsPaid;
		}
	}

	private void RefreshBillboard()
	{
		bool isPowered = this.State.IsPowered;
		if (isPowered)
		{
			// The buildable billboard is added only for an ended, unpaid construction. While
			// unpowered it is closed instead.
			if (this.State.Construction != null && this.State.Construction.Phase == ConstructionState.ConstructionPhase.Ended && !this.IsReadyForCollection)
			{
				BuildableBillboard billboard = this.GetBillboard<BuildableBillboard>();
				if (billboard == null)
				{
					MenuManager.Instance.BillboardManager.AddBillboardMenu(BuildableBillboard.Create(this), 0f);
				}
			}
		}
		else
		{
			BuildableBillboard billboard2 = this.GetBillboard<BuildableBillboard>();
			if (billboard2 != null)
			{
				billboard2.Close();
			}
		}
	}

	public new ResidentialBuildingState State
	{
		get
		{
			return (ResidentialBuildingState)this.state;
		}
		set
		{
			base.State = value;
		}
	}

	public override bool IsStorable
	{
		get
		{
			return this.Profile.IsReward;
		}
	}

	public virtual bool CanUpgrade
	{
		get
		{
			return true;
		}
	}

	protected override void OnPowerUp()
	{
		this.RefreshBillboard();
	}

	protected override void OnPowerDown()
	{
		this.RefreshBillboard();
	}

	/// <summary>
	/// The first call instantiates the bar at the building's bottom in the invisible zero colour.
	/// Later calls only reactivate it and keep the earlier baseline.
	/// </summary>
	public virtual void AddZoningBar(int _defaultBarState = 0)
	{
		if (this.zoningBar == null && this.ZoningBarPrefab != null)
		{
			this.defaultBarState = _defaultBarState;
			this.zoningBar = global::UnityEngine.Object.Instantiate<ObjectMap>(this.ZoningBarPrefab);
			this.zoningBar.transform.SetParent(base.transform, false);
			this.zoningBar.transform.localPosition = this.GetBottomPosition();
			this.zoningBar.Get<MeshRenderer>("Mesh").material.color = this.zeroColor;
		}
		else if (this.zoningBar != null)
		{
			this.zoningBar.gameObject.SetActive(true);
		}
	}

	public virtual void ResetZoningBar()
	{
		// Level 0 returns the bar to defaultBarState alone, which is empty only when the baseline
		// is 0.
		if (this.zoningBar != null)
		{
			this.SetZoningBarLevel(0);
		}
	}

	public virtual void DestroyZoningBar()
	{
		if (this.zoningBar != null)
		{
			global::UnityEngine.Object.Destroy(this.zoningBar.gameObject);
			this.zoningBar = null;
			// The baseline is cleared so the next AddZoningBar sets it fresh.
			this.defaultBarState = 0;
		}
	}

	public virtual void SetZoningBarLevel(int zoningBonus)
	{
		// The height is 5 units at 100 percent and clamped to 0.2–5 unless the sum is exactly 0.
		// For example, 20 + 30 gives 2.5; 1 gives 0.2; 150 gives 5; -10 also gives 0.2.
		int barPercentage = this.defaultBarState + zoningBonus;
		float barHeight = (barPercentage == 0) ? 0f : Mathf.Clamp((float)barPercentage / 100f * 5f, 0.2f, 5f);
		if (this.zoningBar != null)
		{
			// Height and colour both tween over 0.3 seconds.
			this.zoningBar.transform.DOScaleY(barHeight, 0.3f);
			Color color;
			if (barHeight == 0f)
			{
				color = this.zeroColor;
			}
			else
			{
				// A height of 1 or less means a sum up to 20 percent, and 3 or less means up to
				// 60; anything higher uses the level-three colour.
				if (barHeight <= 1f)
				{
					color = this.levelOneColor;
				}
				else
				{
					if (barHeight <= 3f)
					{
						color = this.levelTwoColor;
					}
					else
					{
						color = this.levelThreeColor;
					}
				}
			}
			this.zoningBar.Get<MeshRenderer>("Mesh").material.DOColor(color, 0.3f);
		}
	}
}
