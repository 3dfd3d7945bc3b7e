/// <summary>
/// Profile of a skin part of the avatar (hair, head, tan). Type names the skin slot it fills.
/// </summary>
public class SkinProfile : AvatarPartProfile
{
	public SkinProfile() : base() { }

	/// <summary>
	/// Skin slot the part fills, e.g. "hair", "head" or "tan".
	/// </summary>
	public string Type { get; protected set; }

	public override bool Decode(IDecoder coder)
	{
		string type;
		bool success = coder.Get("type", out type, string.Empty);
		Type = type;

		return base.Decode(coder) && success;
	}
}
