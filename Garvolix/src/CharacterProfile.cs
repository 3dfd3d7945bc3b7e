using System;

/// <summary>
/// Common profile of character.
/// </summary>
public class CharacterProfile : Profile
{
	public CharacterProfile() : base() { }

	public CharacterSex Sex;

	/// <summary>
	/// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		string sex;
		coder.Get("sex", out sex, string.Empty);
		// Only "m" in any case maps to Male. Anything else, including a missing value, maps to
		// Female.
		Sex = sex.ToLower() == "m" ? CharacterSex.Male : CharacterSex.Female;

		return base.Decode(coder);
	}
}
