namespace ELVIVEX
{
	/// <summary>
	/// Status of a server reply (Response.Status). The online bridge and the offline one answer
	/// OK, the visit code tests Success: both names are one value, so a reply reaches the same
	/// branch whichever name its handler reads.
	/// </summary>
	public enum StatusType
	{
		OK = 0,
		Success = OK,
		Failed,
		Disallowed,
		Duplicate,
		NewLogin
	}
}
