namespace ELVIVEX
{
	/// <summary>
	/// The status names the social menu and the save game comparator test a reply against; they
	/// are StatusType values, so they compare with Response.Status.
	/// </summary>
	public static class ResponseStatus
	{
		public const StatusType Ok = StatusType.OK;
		public const StatusType Succeeded = StatusType.Success;
	}
}
