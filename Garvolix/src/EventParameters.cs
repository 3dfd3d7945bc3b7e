/// <summary>
/// Collects the string keys used for event parameters as constants, so every writer and reader of
/// an event spells a key the same way. Because they are const, each value is compiled into the
/// calling code, so changing one takes effect only where callers are rebuilt. Each value is
/// distinct, and a few differ from their field names.
/// </summary>
public static class EventParameters
{
    public const string ObjectType = "objectType";
    public const string ProfileId = "profileId";
    public const string ObjectId = "objectId";
    public const string Name = "name";
    public const string Amount = "amount";
    public const string Level = "level";
    public const string Position = "position";
    public const string Rotation = "rotation";
    public const string Clothes = "clothes";
    public const string Outfit = "outfit";
    public const string Time = "time";
    public const string Feature = "feature";
    public const string BuildingProfile = "buildingProfile";
    public const string UniqueId = "uniqueId";
    public const string BundleVersion = "bundleVersion";
    public const string BaseProfileId = "baseProfileId";
    public const string BuildingState = "buildingState";
    /// <summary>
    /// The field is named BuildingController, but the key itself is "building".
    /// </summary>
    public const string BuildingController = "building";
    public const string Tag = "tag";
    public const string Automatic = "automatic";
    public const string Colors = "colors";
    public const string Collectibles = "collectibles";
    public const string GameState = "gameState";
    public const string Resources = "resources";
    public const string ProductId = "productId";
    public const string Offer = "offer";
    /// <summary>
    /// The field is named BusinessBuffs, but the key itself is just "buffs".
    /// </summary>
    public const string BusinessBuffs = "buffs";
    public const string Slot = "slot";
    public const string Reason = "reason";
    public const string BusinessType = "businessType";
}
