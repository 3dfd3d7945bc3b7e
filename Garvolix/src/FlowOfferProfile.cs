using System;
using NanoUtils;

/// <summary>
/// Offer that uses InAppPurchase but has many variables added so it can be executed in a flow-form system
/// </summary>
public class FlowOfferProfile : Profile
{
	/// <summary>
	/// Title of the popup
	/// </summary>
	public string Title;
	/// <summary>
	/// The id of the Inapp note used by this offer. like the normal store.
	/// </summary>
	public int InAppId;

	/// <summary>
	/// what to set the nextOffer on success
	/// </summary>
	public int NextOfferSuccess;
	/// <summary>
	/// what to set the nextOffer on fail
	/// </summary>
	public int NextOfferFail;

	/// <summary>
	/// The total duration the player has to see the offer. Summed up over each session
	/// </summary>
	public int FullDuration;
	/// <summary>
	/// The maximum seconds that the player is allowed to view the ad in one session
	/// </summary>
	public int SessionDuration;

    /// <summary>
    /// If this is the first offer in the flow, this is set
    /// </summary>
    public bool IsFirst;

    /// <summary>
    /// Whether this is a flow offer, or a rescue offer (which may activate under certain circumstances.)
    /// </summary>
    public FlowOfferType Type;

    /// <summary>
    /// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
    /// </summary>
    /// <param name="coder">IDecoder object to extract the data from.</param>
    /// <returns>True if all the data was successfully extracted, false otherwise.</returns>
    public override bool Decode(IDecoder coder)
	{
		bool success = base.Decode(coder);
		// Title, inAppId and both durations must be present and non-empty or positive for decoding
		// to succeed. The next-offer ids default to 0.
		success &= coder.Get("title", out Title, "") && !string.IsNullOrEmpty(Title);
		success &= coder.Get("inAppId", out InAppId, 0) && InAppId > 0;
		success &= coder.Get("fullDuration", out FullDuration, 0) && FullDuration > 0;
		success &= coder.Get("sessionDuration", out SessionDuration, 0) && SessionDuration > 0;
		coder.Get("nextOfferSuccess", out NextOfferSuccess, 0);
		coder.Get("nextOfferFail", out NextOfferFail, 0);
        coder.Get("isFirst", out IsFirst, false);
        string type;
        coder.Get("type", out type, "");
        // A missing or unknown type defaults to Flow.
        this.Type = type.ToEnum<FlowOfferType>(FlowOfferType.Flow);
		return success;
	}

	public InAppProfile InAppProfile
	{
		get
		{
			// Not cached, so the profile is looked up on every access.
			return GameProfile.Instance.GetProfile<InAppProfile>(InAppId);
		}
	}
}
