/*
 * Pin placed under a tapped road that closes itself when any menu opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoadTapBillboard : BillboardBaseMenu {
  public static RoadTapBillboard Create(RoadController targetObject) {
    var billboard = Instantiate(Assets.Load<RoadTapBillboard>("Menus/RoadTapBillboard"));
    billboard.TrackedObject = targetObject.gameObject;
    // Placed at the road's bottom position; RefreshOffset is empty, so this offset never changes
    // after creation.
    billboard.Offset = targetObject.GetBottomPosition();

    return billboard;
  }

  private void Start() {
    EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.MenuOpened, OnMenuOpened), true);
  }

  private void OnMenuOpened(EventData data){
    Close();
  }

  public override void RefreshOffset() { }
}
