/*
 * Gives one shared set of character ids used by the game. The asset is loaded from
 * Config/CharacterConfiguration on first use of Instance.
 */
using UnityEngine;

public class CharacterConfiguration : ScriptableObject {

	private static CharacterConfiguration instance;

	private static string PATH = "Assets/Resources/Config/CharacterConfiguration.asset";

	public int ResidentialUpgradeCharacter = 70002;
	public int CruiserCharacter = 70023;
	public int ConstructionMenuCharacter = 70002;
	public int SecretaryCharacter = 70025;
	public int CityHallCharacter = 70001;
    public int TouristManager = 70003;

    public static CharacterConfiguration Load()
	{
		return Assets.Load<CharacterConfiguration>("Config/CharacterConfiguration");
	}
	
	public static CharacterConfiguration Instance {
		get {
			// Loads on first access only; if Load returns null, the next access tries again.
			if (instance == null) {
                instance = Load();
			}
			return instance;
		}
	}
}
