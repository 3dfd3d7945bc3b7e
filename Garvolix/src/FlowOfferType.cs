/// <summary>
/// Offer kinds with explicit values: Flow is 0 and Daily is 1.
/// </summary>
public enum FlowOfferType
{
    Flow = 0,
    Daily = 1,
}
