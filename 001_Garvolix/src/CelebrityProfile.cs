/// <summary>
/// Specific profile of celebrity type of character.
/// </summary>
public class CelebrityProfile : Profile
{
	public CelebrityProfile() : base() { }

	/// <summary>
	/// Id of common profile of character.
	/// </summary>
	public int CharacterId;
	/// <summary>
	/// CatchUp: Common profile of character.
	/// </summary>
	public CharacterProfile Character;
	/// <summary>
	/// Celebrity's profession.
	/// </summary>
	public string Profession;

	/// <summary>
	/// Gets gender specifier.
	/// </summary>
	/// <returns>'F' for female, 'M' for male.</returns>
	public string GetGenderSpecifier() {
		return Character.Sex == CharacterSex.Female ? "F" : "M";
	}

	/// <summary>
	/// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		// "characterId" and "profession" both count toward success; a missing key makes Decode
		// return false.
		bool success = coder.Get("characterId", out CharacterId, 0);
		success &= coder.Get("profession", out Profession, string.Empty);

		// Looked up during decoding, so character profiles must already be loaded before
		// celebrities.
		Character = GameProfile.Instance.GetProfile<CharacterProfile>(CharacterId);

		return base.Decode(coder) && success;
	}
}
