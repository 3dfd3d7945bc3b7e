/// <summary>
/// Another player as the server lists them in friend lists and leaderboards, decoded from JSON.
/// </summary>
public class PlayerSocial : IMultiSerializable
{
	#region Properties
	public string Username
	{
		get { return username; }
	}

	public string CityName
	{
		get { return cityName; }
	}

	public CharacterLook Look
	{
		get { return look; }
	}

	public int Residents
	{
		get { return residents; }
	}

	public long Worth
	{
		get { return worth; }
	}
	#endregion

	public PlayerSocial()
	{
	}

	#region Marshaling
	public void Encode(IEncoder coder)
	{
		coder.Add("username", username);
		coder.Add("cityName", cityName);
		if (look != null)
		{
			coder.Add("look", look);
		}
		coder.Add("residents", residents);
		coder.Add("worth", worth);
	}

	/// <summary>
	/// A player without a look keeps it null (CharacterLook.GetLookOrDefault then picks one).
	/// </summary>
	public bool Decode(IDecoder coder)
	{
		coder.Get("username", out username, string.Empty);
		coder.Get("cityName", out cityName, string.Empty);
		IDecoder lookDecoder;
		coder.Get("look", out lookDecoder);
		if (lookDecoder != null)
		{
			look = new CharacterLook();
			look.Decode(lookDecoder);
		}
		coder.Get("residents", out residents, 0);
		coder.Get("worth", out worth, 0L);
		return true;
	}
	#endregion

	#region Data
	private string username;
	private string cityName;
	private CharacterLook look;
	private int residents;
	private long worth;
	#endregion
}
