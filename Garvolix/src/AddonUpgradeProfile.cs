/// <summary>
/// Profile of ADDON upgrade (an add-on of a residential building, bought in the residential
/// upgrade menu and kept in BuildingState.Addons).
/// </summary>
public class AddonUpgradeProfile : UpgradeProfile
{
	/// <summary>
	/// Holds no data of its own; cost, reward and name come from UpgradeProfile.
	/// </summary>
	public AddonUpgradeProfile() : base() {}
}
