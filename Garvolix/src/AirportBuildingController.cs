/*
 * Drives the airport building in the city: it switches between the construction and the opened
 * mesh, rotates the order planes, and keeps order billboards, cost pins and reward pins in step
 * with the airport state. InitWithMeshNode hooks the static PlaneArrived event and the event
 * manager, then calls InitiateForState, which shows the right children and, for an opened airport,
 * starts a Tick loop that calls UpdatePinVisibility every second. State manager events reach
 * RefreshBillboards or CheckFulfilledOrders. Order completion rotates the planes and clears
 * PlaneLanded until a plane arrives again. SetupPlanePin owns rewardPin and costPin, while
 * UpdatePinVisibility owns the order billboard and the building's own HUD pin. While visiting
 * another player, pins are suppressed and polling is skipped.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Linq;

public class AirportBuildingController : StaticCityBuildingController, IEventListener
{
	private EventSubscription subscription;
	private TasksState tasksState;
	private PlayerState playerState;
	private AirportManager manager;
	private AirportState airportState;
	private GameObject addon;
	private GameObject construction;
	
	private BillboardBaseMenu billboard;
	private RewardBillboard rewardPin;
	private CostBillboard costPin;

	[SerializeField]
	private GameObject hudPinPrefabRewardReady;
	
	private IEnumerator tickCoroutine;
	private OrderPlaneController[] planes;
	private int currentPlaneIndex;
	/// <summary>
	/// True while the current plane sits at the building. InitializePlane and PlaneArrived set it,
	/// and RotatePlanes clears it when another plane exists. Reward pins, order billboards and tap
	/// collection all require it.
	/// </summary>
	public bool PlaneLanded;
	/// <summary>
	/// Makes OnEnable call InitializePlane only once.
	/// </summary>
	private bool initialized;
	private float planeAnimationDuration;
	
	/// <summary>
	/// Set by SetupPlanePin when the landed plane shows the VIP gift in place of a reward pin, so
	/// PlaneRewardExists still counts a pending reward.
	/// </summary>
	private bool vipGiftInsteadOfRewardPin;
	private bool isRewardHiddenByVipGift;
	
	public bool PlaneRewardExists
	{
		// PlaneLanded is not checked here, so this can be true before the reward is reachable by
		// tapping.
		get { return airportState.ShippedOrder != null && (rewardPin != null || vipGiftInsteadOfRewardPin); }
	}
	
	public bool IsRewardVIPGift
	{
		get { return isRewardHiddenByVipGift; }
	}
	
	public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
	{
		base.InitWithMeshNode(meshObject, profileId, gameState);

		this.tasksState = gameState.TasksState;
		this.manager = AirportManager.Instance;
		this.playerState = gameState.PlayerState;
		this.airportState = tasksState.Airport;
		
		// Gift hiding applies only once the preference exists, it is still unviewed, and the
		// shipped order is timed.
		isRewardHiddenByVipGift = NanoPrefs.HasKey(PreferenceParameters.AirportVIPGiftViewed) 
			&& 
			!NanoPrefs.GetBool(PreferenceParameters.AirportVIPGiftViewed) 
			&& 
			airportState.ShippedOrder != null 
			&& 
			airportState.ShippedOrder.IsTimed;

		// The mesh must contain "addon2" and "construction" children or this throws.
		this.addon = meshObject.transform.Find ("addon2").gameObject;
		this.construction = meshObject.transform.Find ("construction").gameObject;
		
		// The event is static, so each instance subscribes here and unsubscribes in OnDestroy.
		OrderPlaneController.PlaneArrived += PlaneArrived;
		
		EventManager.Instance.Subscribe(this);
		
		// Passing true includes inactive children, so hidden planes are still found and indexed.
		planes = meshObject.GetComponentsInChildren<OrderPlaneController>(true);
		// Requires at least one plane; the first found starts as the current one.
		currentPlaneIndex = planes[0].Index;
		
		// The longest docking animation is kept as the plane animation duration.
		for (int i = 0; i < planes.Length; i++)
		{
			var duration = planes[i].DockingAnimationDuration;
			if (duration > planeAnimationDuration)
			{
				planeAnimationDuration = duration;
			}
		}
		
		// The building is always shown in this fixed rotation.
		this.State.Rotation = 2;
		// Runs after the planes and the duration are set, and may start Tick when the airport is
		// already open.
		InitiateForState(playerState, tasksState);
		
		if (!playerState.IsUnlocked(Feature.AirportRequests))
		{
			// Only while locked, so the state is rebuilt once the feature opens.
			EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.FeatureLockChanged, FeatureUnlocked));
		}
	}

	/// <summary>
	/// All three branches activate the main mesh. Only an unlocked and opened airport hides the
	/// construction, shows addon2 and starts the loop, so a locked airport and an unopened one look
	/// the same.
	/// </summary>
	private void InitiateForState(PlayerState _playerState, TasksState _tasksState)
	{
		// Stops any running tick before the state may start a new one, avoiding two loops.
		if (tickCoroutine != null) StopCoroutine(tickCoroutine);
		
		if (_playerState.IsUnlocked(Feature.AirportRequests))
		{
			if (_tasksState.Airport.AirportOpened)
			{
				MeshInfo.ActivateMain(true);
				this.construction.SetActive (false);
				this.addon.SetActive(true);
				StartAirport();
			}
			else
			{
				MeshInfo.ActivateMain(true);
				this.construction.SetActive (true);
				this.addon.SetActive(false);
			}
		}
		else
		{
			MeshInfo.ActivateMain(true);
			this.construction.SetActive (true);
			this.addon.SetActive(false);
		}
	}

	/// <summary>
	/// IsConstructed repeats the unlocked-and-opened test. The enumerator is stored so OnDisable
	/// and OnEnable can stop and resume the same loop.
	/// </summary>
	void StartAirport()
	{
		if (IsConstructed)
		{
			tickCoroutine = Tick();
			StartCoroutine(tickCoroutine);
		}
	}
	
	/// <summary>
	/// The plane whose Index equals currentPlaneIndex starts docked with Init(true) and marks
	/// PlaneLanded; every other plane gets Init(false).
	/// </summary>
	void InitializePlane()
	{
		// Setup.
		foreach (var plane in planes)
		{
			if (currentPlaneIndex == plane.Index)
			{
				plane.Init(true);
				PlaneLanded = true;
			}
			else
			{
				plane.Init(false);
			}
		}
		
		initialized = true;
	}

	/// <summary>
	/// The cached state references are replaced before rebuilding, so InitiateForState and later
	/// handlers read the passed gameState rather than the one from init.
	/// </summary>
	public override void RefreshStaticState(GameState gameState)
	{
		this.tasksState = gameState.TasksState;
		playerState = gameState.PlayerState;
		
		this.airportState = tasksState.Airport;
		
		InitiateForState(playerState, tasksState);
		
		base.RefreshStaticState(gameState);
	}
	
	public void Refresh()
	{
		InitiateForState(playerState, tasksState);
	}
	
	/// <summary>
	/// needToCollect means some order is affordable, not shuffling, and either untimed or not yet
	/// expired. fulfilled means some order is unseen, not shuffling and not affordable. Example:
	/// one unseen order whose cost can't be taken gives needToCollect false and fulfilled true, so
	/// the new-order billboard shows. When both flags hold, the complete billboard wins.
	/// </summary>
	public void UpdatePinVisibility()
	{
		var orders = airportState.Orders;
		bool needToCollect = false;
		bool fulfilled = false;

		// With no orders both flags stay false, and the last branch closes everything unless a
		// reward is pending.
		if (orders.Count > 0)
		{
			needToCollect =  orders.Any(po => TransactionManager.Instance.CanTake(po.Cost) && !po.IsShuffling && (!po.IsTimed || NanoTime.CurrentTime <= po.OrderEndTime));
			fulfilled = orders.Any(po => !po.IsSeen && !po.IsShuffling && !TransactionManager.Instance.CanTake(po.Cost));
		}
		
		// A pending reward has priority: order billboards close and only the reward HUD pin shows.
		if (PlaneLanded && airportState.ShippedOrder != null && (rewardPin != null || (airportState.ShippedOrder.IsTimed && !NanoPrefs.GetBool(PreferenceParameters.AirportVIPGiftViewed))))
		{
			if (billboard != null)
			{
				billboard.UnregisterForHudTracking();
				billboard.Close();
				billboard = null;
			}
			// Registers the building's own HUD pin with the reward-ready prefab, separate from any
			// billboard's tracking.
			RegisterForHudTracking(hudPinPrefabRewardReady);
		}
		else if (needToCollect && PlaneLanded) 
		{
			// An existing complete billboard is kept; a new-order billboard is swapped out.
			if (billboard == null || billboard is AirportOrderNewBillboard)
			{
				if (billboard != null && billboard is AirportOrderNewBillboard)
				{
					billboard.UnregisterForHudTracking();
					billboard.Close();
				}
				billboard = AirportOrderCompleteBillboard.Create(this);
				MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard, 0f);
				billboard.RegisterForHudTracking();
			}
			
			// Drops the building's HUD pin so only the order billboard is tracked on the HUD.
			UnregisterForHudTracking();
		}
		else if (fulfilled && PlaneLanded)
		{
			if (billboard == null || billboard is AirportOrderCompleteBillboard)
			{
				if (billboard != null && billboard is AirportOrderCompleteBillboard)
				{
					billboard.UnregisterForHudTracking();
					billboard.Close();
				}
				billboard = AirportOrderNewBillboard.Create(this);
				MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard, 0f);
				billboard.RegisterForHudTracking();
			}
			
			UnregisterForHudTracking();
		}
		else
		{
			// Reached with no pending reward and no eligible order, or with no landed plane; the
			// billboard and the HUD pin are both removed.
			if (billboard != null)
			{
				billboard.UnregisterForHudTracking();
				billboard.Close();
				billboard = null;
			}
			
			UnregisterForHudTracking();
		}
	}
	
	/// <summary>
	/// Reacts only to AirportRequests being unlocked (status true). InitiateForState runs first so
	/// the opened mesh and Tick are in place before pins update.
	/// </summary>
	private void FeatureUnlocked(EventData eventData)
	{
		if (eventData.Get<Feature>("feature") == Feature.AirportRequests && eventData.Get<bool>("status"))
		{
			InitiateForState(playerState, tasksState);
			CheckFulfilledOrders();
		}
	}
	
	/// <summary>
	/// The immediate RefreshBillboards runs even while visiting. The delayed check is scheduled
	/// only when not visiting and the shuffle end is still ahead; an end time already passed gives
	/// _time &lt;= 0 and no delay.
	/// </summary>
	private void OnOrderShuffled(EventData data)
	{
		if(
			!GameController.Instance.VisitManager.IsVisiting
			)
		{
			AirportOrderData _order = data.Get<AirportOrderData>("order");
			if(_order != null)
			{
				// Rechecks just after the shuffle ends; the 0.2 s margin lets the shuffle flag
				// clear first.
				float _time =  (float)(_order.ShuffleEndTime - NanoTime.CurrentTime);
				if(_time > 0)
				{
					ExecuteAfterSeconds(() =>  CheckFulfilledOrders(), _time + 0.2f);
				}
			}
		}
		RefreshBillboards();
	}
	
	private void OnOrderCompleted(EventData data)
	{
		// A missing type reads as null, which also leaves the flag false.
		var rewardType = data.Get<string>("type", null);
		// Any reward type other than "VIP" clears the gift hiding.
		isRewardHiddenByVipGift = rewardType == "VIP";
		
		// Rotation comes first so the refresh sees the new current plane and the cleared
		// PlaneLanded.
		RotatePlanes();
		RefreshBillboards();
	}
	
	private void RefreshBillboards(EventData data = null)
	{
		SetupPlanePin();
		CheckFulfilledOrders();
	}
	
	/// <summary>
	/// Gates on the global player state rather than the cached one, and does nothing while
	/// visiting.
	/// </summary>
	private void CheckFulfilledOrders(EventData data = null)
	{
		if (!GameState.Instance.PlayerState.IsUnlocked(Feature.AirportRequests)
			||
			GameController.Instance.VisitManager.IsVisiting)
		{
			return;
		}
		
		UpdatePinVisibility();
	}
	
	private void PlaneArrived()
	{
		// The sound plays only on the change from not landed to landed, so a repeated arrival is
		// silent.
		if (!PlaneLanded)
		{
			SoundManager.Instance.PlaySoundEffect("mycity_plane_arrived", false, 0f, false);
		}
		PlaneLanded = true;
		
		SetupPlanePin();
		RefreshBillboards();
		
		RefreshViewportVisibility();
	}
	
	/// <summary>
	/// Passed to the reward pin as its collect callback; the state manager calls
	/// OnSucceededCollecting with the granted reward.
	/// </summary>
	void OnCollect()
	{
		StateManager.Instance.CollectAirportOrder(OnSucceededCollecting);
	}
	
	void OnSucceededCollecting(ResourceDictionary reward)
	{
		// Runs only after a reward pin collect, so rewardPin is set here.
		AnimationData.Create(reward, rewardPin.ResourceLayout.GetViewportPositions()).Play();
		
		// Re-evaluates both pins and the billboard against the state left after collecting.
		SetupPlanePin();
		UpdatePinVisibility();
    }

	private IEnumerator Tick()
	{
		// Polls once per second while the manager exists; skipped during visits.
		while (AirportManager.Instance != null)
		{
			if(GameController.Instance.VisitManager.IsVisiting == false)
			{
				UpdatePinVisibility();
			}
			// WaitForSeconds follows scaled game time, so the poll rate follows Time.timeScale.
			yield return new WaitForSeconds(1f);
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Resumes the same enumerator stopped in OnDisable.
		if (tasksState != null && IsConstructed && tickCoroutine != null)
		{
			StartCoroutine(tickCoroutine);
		}

		// airportState is null until InitWithMeshNode runs, so an enable before init touches
		// neither the planes nor the billboards.
		if (airportState != null)
		{
			if (!initialized)
			{
				InitializePlane();
			}
			RefreshBillboards();
		}
	}
	
	protected void OnDisable()
	{
		if (tasksState != null && tickCoroutine != null) StopCoroutine(tickCoroutine);
	}
	
	private void OnDestroy()
	{
		// Removes the static handler so the destroyed building no longer receives plane arrivals.
		OrderPlaneController.PlaneArrived -= PlaneArrived;
		EventManager.Instance.Unsubscribe(this);

		base.OnDestroy();
	}

	public override Bounds GetColliderBounds(bool includeInactive = false)
	{
		// Starting from a zero-size box at the mesh position keeps that point inside the result
		// even when no collider qualifies.
		var bounds = new Bounds(meshNode.transform.position, Vector3.zero);
		foreach (var col in Colliders)
		{
			if (includeInactive || (col.gameObject.activeInHierarchy && col.enabled))
			{
				// ignore plane and gift
				if (col.GetComponent<OrderPlaneController>() != null)
				{
					continue;
				}
				
				bounds.Encapsulate(col.bounds);
			}
		}

		return bounds;
	}
	
	/// <summary>
	/// When locked, a feature-lock popup is shown. When unlocked but not opened, the tap opens the
	/// airport; otherwise it handles the opened airport.
	/// </summary>
	protected override void HandleTap()
	{
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.AirportRequests))
		{
			if (tasksState.Airport.AirportOpened)
			{
				HandleTap_Opened();
			}
			else
			{
				HandleTap_ReadyToOpen();
			}
		}
		else
		{
			var fl = FeatureLockPopup.Create(Feature.AirportRequests);
			MenuManager.Instance.ShowMenu(fl, MenuManager.MenuDisplayMode.Single);
		}
	}
	
	/// <summary>
	/// Goes straight to the opened handling without the lock or opened checks.
	/// </summary>
	protected override void HandleVirtualTap()
	{
		HandleTap_Opened(true);
	}
	
	void HandleTap_ReadyToOpen()
	{
		// The state change comes first, then the effects. Refresh then switches the mesh to the
		// opened layout and starts Tick through InitiateForState.
		StateManager.Instance.AirportConstructionOpen(this);
		
		ShowOpenDust();
		ShowPlacementFireworks();
		ShowOpeningBalloons();

		Refresh();
	}
	
	void HandleTap_Opened(bool collectRewardFirst = false)
	{
		// A virtual tap always opens the menu with the reward first instead of collecting.
		if (PlaneLanded && airportState.ShippedOrder != null && !collectRewardFirst)
		{
			CollectReward();
		}
		else
		{
			manager.Update();
			
			var menu = AirportMenu.Create ();
	        // When Create returns null, the tap shows nothing.
	        if (menu != null)
	        {
				if (collectRewardFirst)
				{
					menu.OpenOrderWithRewardFirst();
				}
				
				MenuManager.Instance.ShowMenu(menu, MenuManager.MenuDisplayMode.Single);
	        }
		}
	}
	
	/// <summary>
	/// With a reward pin, collection goes through the pin. Otherwise the tap opens the VIP gift:
	/// marking it viewed lets the following SetupPlanePin create a regular reward pin for the
	/// landed plane instead.
	/// </summary>
	public void CollectReward()
	{
		if (rewardPin != null)
		{
			rewardPin.OnCollectClicked();
		}
		else
		{
			// normal collect will hide the gift - so we need to handle it accordingly
			NanoPrefs.SetBool(PreferenceParameters.AirportVIPGiftViewed, true);
			SetupPlanePin();
			vipGiftInsteadOfRewardPin = false;
			isRewardHiddenByVipGift = false;
			
			
			SoundManager.Instance.PlaySoundEffect("mycity_plane_vip_openbox", false, 0f, true);
		}
	}
	
	/// <summary>
	/// Example with planes indexed 0 and 1 and current 0: plane 1 gets Setup(true), PlaneLanded
	/// turns false, plane 0 gets Setup(), and the current index becomes 1.
	/// </summary>
	private void RotatePlanes()
	{
		int newNextPlaneIndex = 0;
		foreach (var plane in planes)
		{
			// The other plane becomes the next one and the landed flag resets until PlaneArrived.
			// With one plane the index falls back to 0.
			if (plane.Index != currentPlaneIndex)
			{
				plane.Setup(true);
				PlaneLanded = false;
				newNextPlaneIndex = plane.Index;
			}
			else
			{
				plane.Setup();
			}
		}
		
		FloatingTextBillboard.CreateAsBillboard("Shipped!", this.gameObject, GetTopPosition());
		
		currentPlaneIndex = newNextPlaneIndex;
	}
	
	/// <summary>
	/// Pins are rebuilt from the shipped order and the landed state. An existing reward pin is left
	/// as is unless visiting or the shipped order is gone.
	/// </summary>
	private void SetupPlanePin()
	{
		// Visitors never see reward pins or gifts.
		if(GameController.Instance.VisitManager.IsVisiting)
		{
			if (rewardPin != null)
			{
				rewardPin.Close();
				rewardPin = null;
			}
			foreach (var plane in planes)
			{
				plane.DontDoTheGift();
			}
			return;
		}

		// With no shipped order, both pins close.
		if (airportState.ShippedOrder == null)
		{
			if (costPin != null)
			{
				costPin.Close();
				costPin = null;
			}
			if (rewardPin != null)
			{
				rewardPin.Close();
				rewardPin = null;
			}
		}
		else if (rewardPin == null)
		{
			// With more than two planes, approachingPlane ends as the last non-current plane in
			// the array.
			OrderPlaneController landingPlane = null;
			OrderPlaneController approachingPlane = null;
			foreach (var plane in planes)
			{
				if (currentPlaneIndex == plane.Index)
				{
					landingPlane = plane;
				}
				else
				{
					approachingPlane = plane;
				}
			}
			
			// The landed plane shows either the VIP gift or the reward pin, never both.
			if (landingPlane != null && PlaneLanded)
			{
				// Once the plane has landed, its cost pin gives way to the gift or the reward pin.
				if (costPin != null)
				{
					costPin.Close();
					costPin = null;
				}
				if (airportState.ShippedOrder.IsTimed && !NanoPrefs.GetBool(PreferenceParameters.AirportVIPGiftViewed))
				{
					landingPlane.DoTheGift();
					vipGiftInsteadOfRewardPin = true;
				}
				else
				{
					landingPlane.DontDoTheGift();
					vipGiftInsteadOfRewardPin = false;
					
					rewardPin = RewardBillboard.Create(
						landingPlane.GetPinHolderObject(),
						airportState.ShippedOrder.Reward.GetResourceMap(),
						OnCollect,
						this
						);
	
					rewardPin.WithCollectSound("mycity_collect_reward");
					rewardPin.DoTheBajadera();
					MenuManager.Instance.BillboardManager.AddBillboardMenu(rewardPin, 0f);
				}
			}
			
			// Before landing, the approaching plane shows the cost of the shipped order instead.
			if (approachingPlane != null && !PlaneLanded && costPin == null)
			{
				costPin = CostBillboard.Create(
					approachingPlane.GetPinHolderObject(),
					airportState.ShippedOrder.Cost.GetResourceMap()
					);
					
				MenuManager.Instance.BillboardManager.AddBillboardMenu(costPin, 0f);
			}
		}
	}
	
	/// <summary>
	/// Uses the cached states, so it reflects the state given at init or at the last
	/// RefreshStaticState.
	/// </summary>
	private bool IsConstructed
	{
		get
		{
			return playerState.IsUnlocked(Feature.AirportRequests) && tasksState.Airport.AirportOpened;
		}
	}
	
	#region IEventListener implementation
	/// <summary>
	/// FeatureLockChanged reaches CheckFulfilledOrders through this list and also, if the feature
	/// was locked at init, FeatureUnlocked through the separate subscription.
	/// </summary>
	public System.Collections.Generic.List<EventSubscription> GetSubscriptions()
	{
		// Most subscriptions are tied to the state manager as source; the intro event accepts any
		// sender.
		return new System.Collections.Generic.List<EventSubscription>()
		{
			EventSubscription.Create(GameEvent.AirportOrderCompleted, OnOrderCompleted, StateManager.Instance),
			EventSubscription.Create(GameEvent.AirportOrderShuffled, OnOrderShuffled, StateManager.Instance),
			EventSubscription.Create(GameEvent.AirportOrderShuffleSpedUp, RefreshBillboards, StateManager.Instance),
			EventSubscription.Create(GameEvent.AirportOrderStarted, CheckFulfilledOrders, StateManager.Instance),
			EventSubscription.Create(GameEvent.CollectiblesChanged, CheckFulfilledOrders, StateManager.Instance),
			EventSubscription.Create(GameEvent.FeatureLockChanged, CheckFulfilledOrders, StateManager.Instance),
			EventSubscription.Create(GameEvent.IntroAnimationFinished, RefreshBillboards)
		};
	}
	#endregion
}
