/// <summary>
/// Decodes a city status: base data first, then prerequisite conditions, an optional upgrade id and
/// a description. IsUpgradeable holds only for a positive upgrade id, and a missing one reads as 0.
/// The returned success reflects only the base decode.
/// </summary>
public class CityStatusProfile : Profile
{
	public CityStatusProfile() : base() { }

	public int UpgradeId { get; protected set; }
	public ConditionDictionary Prerequisites { get; protected set; }
	public string Description { get; protected set; }

	public bool IsUpgradeable { get { return UpgradeId > 0; } }

	public override bool Decode(IDecoder coder)
	{
		bool success = base.Decode(coder);

		var prereq = new ConditionDictionary();
		coder.Get<ConditionDictionary>("prerequisites", ref prereq);
		Prerequisites = prereq;

		int upgradeId;
		coder.Get("upgradeId", out upgradeId, 0);
		UpgradeId = upgradeId;

		string description;
		coder.Get("description", out description, string.Empty);
		Description = description;

		return success;
	}
}
