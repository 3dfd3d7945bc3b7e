/// <summary>
/// Profile of EMPTY upgrade (used for overriding previously purchased upgrade).
/// </summary>
public class EmptyUpgradeProfile : UpgradeProfile
{
	/// <summary>
	/// Holds no data of its own; only its type marks it.
	/// </summary>
	public EmptyUpgradeProfile() : base() {}
}
