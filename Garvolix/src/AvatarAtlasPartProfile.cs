using Spine.Unity;

/// <summary>
/// Maps an avatar part (clothes or skin profile id) to the Spine atlas that holds its regions.
/// Each part's atlas sits in its own "&lt;id&gt;_bundle" asset bundle, as quest characters do.
/// </summary>
public static class AvatarAtlasPartProfile
{
	/// <summary>
	/// Folder of the avatar part atlases; an atlas is named after its part id.
	/// </summary>
	public const string ATLAS_PATH = "Characters/Avatar/Parts/";

	/// <summary>
	/// Loads the atlas of the avatar part with the given profile id; null when it can't be found.
	/// </summary>
	public static AtlasAsset GetAtlasAsset(int profileId)
	{
		return Assets.LoadAtlasAsset(profileId, ATLAS_PATH + profileId + "_Atlas");
	}
}
