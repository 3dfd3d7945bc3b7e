namespace ELVIVEX
{
	/// <summary>
	/// Loads the save game string a game bridge hands over (local or from the server).
	/// </summary>
	public interface ISaveGameLoader
	{
		void LoadSaveGame(string saveGame);
	}
}
