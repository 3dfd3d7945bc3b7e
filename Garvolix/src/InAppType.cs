/// <summary>
/// Kind of an in-app product (InAppProfile.Type): cash bought with gems, gems bought with money,
/// or a flow offer.
/// </summary>
public enum InAppType
{
	Cash,
	Gems,
	FlowOffer
}
