/*
 * Pairs an event name with a celebrity and saves the celebrity as its profile id, looked up again
 * on decode. Success reflects only whether that id was read.
 */
using UnityEngine;

public class VenueEventState : IMultiSerializable
{
	public CelebrityProfile Celebrity;
	public string EventName;

	public void Encode(IEncoder coder)
	{
		coder.Add("eventName", EventName);
		coder.Add("celebrity", Celebrity.ProfileId);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("eventName", out EventName, string.Empty);
		int id;
		var success = coder.Get("celebrity", out id);
		Celebrity = GameProfile.Instance.GetProfile<CelebrityProfile>(id);
		return success;
	}
}
