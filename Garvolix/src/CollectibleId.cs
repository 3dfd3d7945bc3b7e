/// <summary>
/// Collectible ids the code names. Collectible ids are plain ints; GetFirstCollectible gives
/// UNKNOWN when a reward holds no collectible.
/// </summary>
public static class CollectibleId {
	public const int UNKNOWN = 0;
}
