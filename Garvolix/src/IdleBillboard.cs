/// <summary>
/// 'Idle' marker over a business or material shop with nothing to do; a tap forwards to the
/// building, which opens its contracts.
/// </summary>
public class IdleBillboard : BuildingPinBillboard<BuildingController> {
	public static IdleBillboard Create(BusinessBuildingController building) {
		return CreateOver<IdleBillboard>(building);
	}

	public static IdleBillboard Create(MaterialShopBuildingController building) {
		return CreateOver<IdleBillboard>(building);
	}
}
