/// <summary>
/// Profile of a part of the player's avatar that can be bought in the avatar menu (outfits, faces,
/// clothes, skins).
/// </summary>
public class AvatarPartProfile : Profile
{
	public AvatarPartProfile() : base() { }

	#region Properties

	/// <summary>
	/// Price of the part. A part with a gem price is sold for gems, otherwise for cash.
	/// </summary>
	public ResourceDictionary Cost { get; protected set; }
	/// <summary>
	/// Sex of the avatars that can wear the part.
	/// </summary>
	public CharacterSex Sex { get; protected set; }
	/// <summary>
	/// Whether the part is offered in the avatar menu at all.
	/// </summary>
	public bool IsBuyable { get; protected set; }
	/// <summary>
	/// Requirements that unlock the part (the player's level).
	/// </summary>
	public ConditionDictionary Requirement { get; protected set; }

	/// <summary>
	/// Whether the part is shown in the avatar menu.
	/// </summary>
	protected bool visible;

	#endregion

	#region Public methods

	/// <summary>
	/// Player level the part unlocks at; a part without a level requirement unlocks at level 1.
	/// </summary>
	public int GetUnlockLevel() {
		return Requirement.GetConditionByType<LevelCondition>(ConditionType.Level);
	}

	/// <summary>
	/// Whether the player has reached the level the part unlocks at.
	/// </summary>
	public bool IsUnlocked() {
		return GameState.Instance.PlayerState.Level >= GetUnlockLevel();
	}

	public bool IsVisible() {
		return visible;
	}

	/// <summary>
	/// Missing keys default to: free, male, buyable, visible and no requirement.
	/// </summary>
	public override bool Decode(IDecoder coder)
	{
		ResourceDictionary cost = ResourceDictionary.Create();
		coder.Get<ResourceDictionary>("cost", ref cost);
		Cost = cost;

		string sex;
		coder.Get("sex", out sex, "m");
		Sex = CharacterLook.SexFromString(sex);

		bool isBuyable;
		coder.Get("isBuyable", out isBuyable, true);
		IsBuyable = isBuyable;

		coder.Get("isVisible", out visible, true);

		ConditionDictionary requirement = new ConditionDictionary();
		coder.Get<ConditionDictionary>("requirement", ref requirement);
		Requirement = requirement;

		return base.Decode(coder);
	}

	#endregion
}
