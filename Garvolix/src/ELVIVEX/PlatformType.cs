namespace ELVIVEX
{
	/// <summary>
	/// Client platform sent in every header (GameBridge.GetPlatform).
	/// </summary>
	public enum PlatformType
	{
		Android,
		IOS
	}
}
