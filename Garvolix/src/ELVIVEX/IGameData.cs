using System.Collections.Generic;

namespace ELVIVEX
{
	/// <summary>
	/// A data set the server can replace: its hashes go out with the first communication, and the
	/// profiles the server sends back come in through UpdateProfiles.
	/// </summary>
	public interface IGameData
	{
		Dictionary<string, string> Hashes(string secretKey);

		void UpdateProfiles(Dictionary<string, string> profiles);
	}
}
