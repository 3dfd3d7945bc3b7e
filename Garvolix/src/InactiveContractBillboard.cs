/*
 * Pin above a business building with inactive contracts; it forwards taps to the building and
 * closes itself once no inactive contracts remain.
 */
using UnityEngine;
using UnityEngine.UI;

public class InactiveContractBillboard : BillboardBaseMenu {
  private BusinessBuildingController building;
  private SequentialContractList contracts;

  public override int ZOffset {
    get {
      const int greenProgress = 5;
      return greenProgress;
    }
  }

  public static InactiveContractBillboard Create(BusinessBuildingController building) {
    var billboard = Load<InactiveContractBillboard>();

    billboard.TrackedObject = building.gameObject;
    billboard.building = building;
    billboard.RefreshOffset();
    billboard.contracts = (SequentialContractList)building.Contracts;
    // Refresh runs on every list change, so the pin closes as soon as the last inactive contract
    // leaves; DestroySelf removes the handler.
    billboard.contracts.ContractListChanged += billboard.Refresh;

    return billboard;
  }

  public override void RefreshOffset() {
    Offset = building.GetTopPosition();
  }

  private void Start() {
    // The first check also closes a pin created while the inactive list is already empty.
    Refresh();
  }

  public void OnPinClicked() {
    building.OnTap();
  }

  private void Refresh() {
    if (contracts.Inactive.Count == 0) {
      Close();
    }
  }

  public override void DestroySelf() {
    contracts.ContractListChanged -= Refresh;
    base.DestroySelf();
  }

}
