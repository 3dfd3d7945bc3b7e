/// <summary>
/// Bit flags for ad kinds; powers of two combine, e.g. Banner|RewardedVideo = 5.
/// </summary>
[System.Flags]
public enum AdType
{
    None = 0,
    Banner = 1,
    Interstitial = 2,
    RewardedVideo = 4,
    Game = 8,
}
