using System.Collections.Generic;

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
	/// Id of the building profile of the celebrity's house.
	/// </summary>
	public int HouseId;
	/// <summary>
	/// Rank the celebrity holds before any stage is finished.
	/// </summary>
	public int Rank;
	/// <summary>
	/// Events of each stage, by one-based stage index.
	/// </summary>
	public Dictionary<int, List<CelebrityEventData>> Events = new Dictionary<int, List<CelebrityEventData>>();

	/// <summary>
	/// Gets the rank the celebrity starts from.
	/// </summary>
	public int BaseRank() {
		return Rank;
	}

	/// <summary>
	/// Gets the events of the given one-based stage, or null when the stage has none.
	/// </summary>
	public List<CelebrityEventData> GetEventsForStage(int stage) {
		List<CelebrityEventData> events;
		return Events.TryGetValue(stage, out events) ? events : null;
	}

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
		coder.Get("houseId", out HouseId, 0);
		coder.Get("baseRank", out Rank, 0);

		// "events" maps each stage index to its list of events.
		Events.Clear();
		IDecoder eventsDecoder;
		if (coder.Get("events", out eventsDecoder))
		{
			for (int i = 0; i < eventsDecoder.Count; i++)
			{
				string stageKey;
				List<CelebrityEventData> stageEvents;
				if (eventsDecoder.GetKey(i, out stageKey) && eventsDecoder.Get(stageKey, out stageEvents))
				{
					Events[int.Parse(stageKey)] = stageEvents;
				}
			}
		}

		// Looked up during decoding, so character profiles must already be loaded before
		// celebrities.
		Character = GameProfile.Instance.GetProfile<CharacterProfile>(CharacterId);

		return base.Decode(coder) && success;
	}
}
