/// <summary>
/// Purchase states of a flow offer, numbered explicitly 0–3, NotBought through Ended.
/// </summary>
public enum FlowOfferStatus
{
    NotBought = 0,
    PurchaseInProgress = 1,
    Bought = 2,
    Ended = 3,
}
