/// <summary>
/// Shown over a friend's busy business during a visit while speed-ups can still be sent; a tap on
/// it or on the building sends a speed-up for the building's running contract.
/// </summary>
public class RemoteSpeedupBillboard : BuildingPinBillboard<BusinessBuildingController> {
	public override bool IsVisit { get { return true; } }

	public static RemoteSpeedupBillboard Create(BusinessBuildingController building) {
		return CreateOver<RemoteSpeedupBillboard>(building);
	}

	public override bool TryStealBuildingTap() {
		StateManager.Instance.SpeedupContractRemotely(targetBuilding.State, targetBuilding.Contracts.GetFirstOngoingContract());
		return true;
	}
}
