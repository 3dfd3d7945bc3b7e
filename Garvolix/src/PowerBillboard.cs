/// <summary>
/// Warning over a building that is not connected to the road network (and so has no power); a
/// tap forwards to the building.
/// </summary>
public class PowerBillboard : BuildingPinBillboard<BuildingController> {
	public static PowerBillboard Create(BuildingController building) {
		return CreateOver<PowerBillboard>(building);
	}
}
