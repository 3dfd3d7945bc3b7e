/// <summary>
/// Profile of a piece of clothes of the avatar. Type names the clothes slot it fills; accessories
/// are sold on their own tab of the avatar menu, the other clothes come with outfits.
/// </summary>
public class ClothesProfile : AvatarPartProfile
{
	public ClothesProfile() : base() { }

	/// <summary>
	/// Clothes slot the piece fills.
	/// </summary>
	public string Type { get; protected set; }

	/// <summary>
	/// Whether the piece is an accessory.
	/// </summary>
	protected bool accessory;

	public bool IsAccessory() {
		return accessory;
	}

	public override bool Decode(IDecoder coder)
	{
		string type;
		bool success = coder.Get("type", out type, string.Empty);
		Type = type;

		coder.Get("isAccessory", out accessory, false);

		return base.Decode(coder) && success;
	}
}
