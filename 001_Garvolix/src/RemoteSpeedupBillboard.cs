/// <summary>
/// Shown over a friend's busy business during a visit while speed-ups can still be sent; a tap
/// forwards to the building, whose contracts menu sends the speed-up.
/// </summary>
public class RemoteSpeedupBillboard : BuildingPinBillboard<BusinessBuildingController> {
	public override bool IsVisit { get { return true; } }

	public static RemoteSpeedupBillboard Create(BusinessBuildingController building) {
		return CreateOver<RemoteSpeedupBillboard>(building);
	}
}
