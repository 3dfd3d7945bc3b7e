/*
 * Shows a checkmark above a residential building when the player can pay at least one of that
 * building's upgrade costs. Start runs the check once and registers for resource-change and
 * cost-shuffle events; OnDestroy unregisters. Any resource change re-runs the check. The two
 * shuffle events re-run it only when their objectId matches this building.
 */
using System.Collections.Generic;
using UnityEngine;

public  class UpgradeableBillboard : BillboardBaseMenu, IEventListener {

  protected ResidentialBuildingController targetBuilding;

  public override int ZOffset {
    get { return -11; }
  }

  [SerializeField] private GameObject checkmark;

  private int duration;

//-----------------------------------------------------------------------------
// Public Methods
//-----------------------------------------------------------------------------
  public static UpgradeableBillboard Create(ResidentialBuildingController building) {
    var menu = BillboardBaseMenu.Load<UpgradeableBillboard>();
    menu.TrackedObject = building.gameObject;
    menu.Offset = building.GetTopPosition();
    menu.targetBuilding = building;
    
    return menu;
  }

  public void Start() {
    RefreshUpgradeAvailability();
    AddSubs();
  }

  public void OnDestroy() {
    RemoveSubs();
  }

  public void OnClick() {
    if(targetBuilding != null) {
      SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin");
      targetBuilding.OnTap();
    }
  }

  /// <summary>
  /// Returned to the event manager through GetSubscriptions. It is filled in AddSubs before
  /// Subscribe is called, so the manager sees every entry.
  /// </summary>
  List<EventSubscription> subs = new List<EventSubscription>();

  private void AddSubs() {
    subs.Add(EventSubscription.Create(GameEvent.PlayerResourcesChanged, OnResidentsChanged));

    // We rely on the event manager to know when the relevant event has been changed
    subs.Add(EventSubscription.Create(GameEvent.ResidentialCostShuffled, CostShuffled));
    subs.Add(EventSubscription.Create(GameEvent.ResidentialCostShuffleSpedUp, CostShuffleSpedUp));

    EventManager.Instance.Subscribe(this);
  }

  private void RemoveSubs() {
    EventManager.Instance.Unsubscribe(this);
  }

  public List<EventSubscription> GetSubscriptions() {
    return subs;
  }

  public void CostShuffled(EventData data) {
    // Events for other buildings are ignored. A missing objectId reads as -1.
    if (data.Get<long>("objectId", -1) == targetBuilding.State.ObjectId) {
      RefreshUpgradeAvailability();
    }
  }

  public void CostShuffleSpedUp(EventData data) {
    if (data.Get<long>("objectId", -1) == targetBuilding.State.ObjectId) {
      // Cancels any pending delayed call of the refresh, then refreshes at once.
      CancelInvoke("RefreshUpgradeAvailability");
      RefreshUpgradeAvailability();
    }
  }

  private void OnResidentsChanged(EventData data) {
    RefreshUpgradeAvailability();
  }

  public void RefreshUpgradeAvailability() {
    var shouldDisplay = false;
    // Stops at the first cost the transaction manager can take. A building with no costs hides the
    // checkmark.
    foreach (var cost in targetBuilding.State.GetAllUpgradeCosts()) {
      if (TransactionManager.Instance.CanTake(cost)) {
        shouldDisplay = true;
        break;
      }
    }
    checkmark.SetActive(shouldDisplay);
  }

  public override void RefreshOffset() {
    Offset = targetBuilding.GetTopPosition();
  }
}
