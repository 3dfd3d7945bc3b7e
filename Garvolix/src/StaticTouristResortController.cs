/*
 * Drives a tourist resort that is part of the static city layout. A tap collects tourist tax when
 * the feature is unlocked and tax is ready, opens the resort menu when tax is not ready, and
 * otherwise shows a floating unlock hint. A money icon under the mesh's Animator is shown through
 * its "Active" bool only while tax is ready, no visit is running and edit mode is off. Only
 * GameStarted is subscribed at init, and the tourist and feature-lock subscriptions are added when
 * that event arrives.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaticTouristResortController : StaticCityBuildingController, IEventListener
{
	private Animator moneyAnimator;
	private Transform money;
	private MeshRenderer moneyMesh;
	private bool moneyActive;
	private bool editModeActive;

	public CityBuildingState State
	{
		get
		{
			return (CityBuildingState)this.state;
		}
		set
		{
			this.state = value;
		}
	}

	protected override bool CanFinishConstruction()
	{
		return GameState.Instance.PlayerState.IsUnlocked(Feature.TouristCap);
	}

	protected override void HandleTap()
	{
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.TouristResorts))
		{
			bool taxReady = GameController.Instance.CityManager.IsTouristTaxReady();
			if (taxReady)
			{
				ResourceDictionary resourceDictionary = StateManager.Instance.CollectTouristTax();
				// The coin animation starts at the money icon if one was found, or else at the top
				// of the building. The viewport point is cast to Vector2, which drops its depth.
				Vector3 position = (!(money == null)) ? money.transform.position : base.transform.position + GetTopPosition();
				AnimationData.Create((Vector2)Camera.main.WorldToViewportPoint(position), resourceDictionary.GetResourceMap(), false).Play();
				SoundManager.Instance.PlaySoundEffect("sold_collect_money", false, 0f, false);
				// Runs again after collecting so that the icon hides once tax is no longer ready.
				UpdateMoneyIcon();
			}
			else
			{
				MenuManager.Instance.ShowMenu(TouristResortMenu.Create(null), MenuManager.MenuDisplayMode.Single);
			}
		}
		else
		{
			int level;
			if (Parameters.Instance.GetLevelForFeatureIfApplicable(Feature.TouristResorts, out level))
			{
				FloatingTextBillboard.CreateAsBillboard("Reach level " + level + " to unlock!", base.gameObject, GetTopPosition());
			}
			else
			{
				FloatingTextBillboard.CreateAsBillboard("Play more to unlock!", base.gameObject, GetTopPosition());
			}
		}
	}

	public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
	{
		base.InitWithMeshNode(meshObject, profileId, gameState);
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.GameStarted, this.OnGameStarted, null), true);
		// A mesh with no Animator leaves the money icon unset, since it is looked up under the
		// animator's transform.
		this.moneyAnimator = this.meshNode.GetComponent<Animator>();
		this.money = (this.moneyAnimator == null) ? null : NanoUtils.Utility.FindInSubtree(this.moneyAnimator.transform, "money");
		if (this.money != null)
		{
			this.moneyMesh = this.money.GetComponent<MeshRenderer>();
		}
		// Takes the current edit mode as its starting value, and ToggledEditMode keeps it in sync
		// until OnDestroy removes the handler.
		this.editModeActive = LevelController.Instance.EditModeActive;
		LevelController.OnEditModeToggled += this.ToggledEditMode;
		// Invoke finds the method by its name half a second later, so renaming UpdateMoneyIcon
		// breaks this call without any compile error.
		base.Invoke("UpdateMoneyIcon", 0.5f);
		this.State.Rotation = 2;
	}

	public override void RefreshStaticState(GameState gameState)
	{
		this.RefreshState();
		this.UpdateMoneyIcon();
	}

	private readonly List<EventSubscription> subs = new List<EventSubscription>();

	private void AddSubs()
	{
		subs.Add(EventSubscription.Create(GameEvent.TouristsChanged, this.OnTouristsChanged, null));
		subs.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, this.OnFeatureUnlocked, null));

		EventManager.Instance.Subscribe(this);
	}

	public List<EventSubscription> GetSubscriptions()
	{
		return subs;
	}

	private void OnGameStarted(EventData data)
	{
		this.AddSubs();
	}

	private void OnTouristsChanged(EventData data)
	{
		this.UpdateMoneyIcon();
	}

	private void OnFeatureUnlocked(EventData data)
	{
		Feature feature = data.Get<Feature>("feature", Feature.None);
		// Lock changes for any other feature are ignored.
		if (feature == Feature.TouristResorts)
		{
			this.UpdateMoneyIcon();
		}
	}

	private void UpdateMoneyIcon()
	{
		if (this.moneyMesh != null)
		{
			// The renderer is switched back on each time, so whether the icon shows depends only
			// on the animator's "Active" bool.
			this.moneyMesh.enabled = true;
		}
		this.SetMoneyActive(GameController.Instance.CityManager.IsTouristTaxReady() && !GameController.Instance.VisitManager.IsVisiting);
	}

	public override void OnDestroy()
	{
		EventManager.Instance.Unsubscribe(this);
		// The handler on the static event has to be removed, or the event keeps a reference to
		// this destroyed controller.
		LevelController.OnEditModeToggled -= this.ToggledEditMode;
		base.OnDestroy();
	}

	private void ToggledEditMode(bool isOn)
	{
		this.editModeActive = isOn;
		if (this.moneyAnimator != null)
		{
			// Edit mode only hides or shows the icon and, unlike SetMoneyActive, never fires the
			// tutorial event.
			this.moneyAnimator.SetBool("Active", this.moneyActive && !this.editModeActive);
		}
	}

	public void SetMoneyActive(bool active)
	{
		this.moneyActive = active;
		// If the animator is missing or inactive, only the flag is stored, and the animator takes
		// it up at the next call here or at the next edit-mode toggle.
		if (this.moneyAnimator != null && this.moneyAnimator.isActiveAndEnabled)
		{
			this.moneyAnimator.SetBool("Active", this.moneyActive && !this.editModeActive);
			if (this.moneyActive && !this.editModeActive)
			{
				EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial, null).Add("name", "Feature_TouristTax"));
			}
		}
	}
}
