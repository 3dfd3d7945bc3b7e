/// <summary>
/// Reports whether ads are ready for the given AdType flag mask.
/// </summary>
public interface IAdAvailabilityStatusProvider
{
    bool IsAdReady(AdType adTypeMask);
}
