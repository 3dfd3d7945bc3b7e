/*
 * Tracks one celebrity's progress with a single counter of completed stages, from which every
 * stage number below is derived, alongside an ongoing order, a current event and a house object
 * id. FinishStage advances the counter and clears the order. StartEvent picks an event for the
 * current stage. Encode and Decode save the profile as its id and look it up again on load. Small
 * serializable holders for event text, a timed boost and a grid plot follow.
 */
using System;

using UnityEngine;

using NanoUtils;

public class CelebrityState : IMultiSerializable
{
	public CelebrityProfile Profile;
	private AirportOrderData ongoingOrderData;
	public CelebrityEventState CurrentEvent;
	private int stage;
    public long HouseObjectId;
	
	public AirportOrderData OngoingOrder { get { return ongoingOrderData; } }

	public int TotalStagesCompleted() {
		return stage;
	}	
	
	/// <summary>
	/// The first three stages are the standard ones. With stage 5 this returns 3, while
	/// HotelOrdersCompleted returns 2.
	/// </summary>
	public int LastFinishedStandardStage() {
		return Mathf.Min(stage, 3);
	}

	public int HotelOrdersCompleted() {
		return Mathf.Max(0, stage - 3);
	}

	/// <summary>
	/// The value is clamped to 1..4, so stage 0 gives 1 and any stage of 3 or more gives 4.
	/// </summary>
	public int CurrentStageIndex() {
		return Mathf.Clamp(stage + 1, 1, 4);
	}

	public int NextStageNumber() {
		return Mathf.Min(stage + 2, 4);
	}

	/// <summary>
	/// With no stage finished this is one below BaseRank; after three stages it is BaseRank + 2.
	/// </summary>
	public int PassedStageRank() {
		return Profile.BaseRank() + LastFinishedStandardStage() - 1;
	}

	public bool HasFinishedStandardStages() {
		return stage >= 3;
	}

    public bool HasBuilding() {
        return HouseObjectId != 0;
    }
	
	public static CelebrityState Create(CelebrityProfile profile) {
		return new CelebrityState { Profile = profile, stage = 0 };
	}
	
	public void FinishStage()
	{
		stage += 1;
		ongoingOrderData = null;
	}
	
	public void StartOrder(AirportOrderData order)
	{
		ongoingOrderData = order;
	}

	public void StartEvent()
	{
		// If the current stage has no events, CurrentEvent keeps its previous value.
		var events = Profile.GetEventsForStage(CurrentStageIndex());
		if (events != null && events.Count > 0) {
			CurrentEvent = new CelebrityEventState(Utility.Random(events));
		}
	}

	public void Encode(IEncoder coder)
	{
		// Profile.ProfileId is read here, so Profile must be set before encoding.
		coder.Add("order", ongoingOrderData);
		coder.Add("stage", stage);
		coder.Add("profileId", Profile.ProfileId);
        coder.Add("houseObjectId", HouseObjectId);
		coder.Add("currentEvent", CurrentEvent);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("order", ref ongoingOrderData);
		coder.Get("stage", out stage);
        coder.Get("houseObjectId", out HouseObjectId);
		coder.Get("currentEvent", ref CurrentEvent);
		int id;
		var success = coder.Get("profileId", out id);
		// The profile is looked up from the saved id, and only that read decides the return value.
		Profile = GameProfile.Instance.GetProfile<CelebrityProfile>(id);
		return success;
	}

	public string GetMessage()
	{
		// Without a started event, this falls back to the message of the first event listed for
		// the current stage.
		return CurrentEvent == null ? Profile.GetEventsForStage(CurrentStageIndex())[0].Message : CurrentEvent.Message;
	}

	public int GetBuilding ()
	{
        // OngoingOrder is read only when on stage index 1, and it must be set there. In every
        // other case the result is -1.
        return CurrentStageIndex() == 1 && OngoingOrder.OrderIndex == 3 ? Profile.HouseId : -1;
	}
}

public class CelebrityEventState : IMultiSerializable
{
	public string Name;
	public string Message;

	public CelebrityEventState()
	{
	}

	public CelebrityEventState(CelebrityEventData eventDataData)
	{
		Name = eventDataData.Name;
		Message = eventDataData.Message;
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("name", out Name, string.Empty);
		coder.Get("message", out Message, string.Empty);
		return true;
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("name", Name);
		coder.Add("message", Message);
	}
}

public class HRBoostState : IMultiSerializable
{
	public HRBoostProfile Profile;
	public long EndTime;

	public static HRBoostState Create(HRBoostProfile profile, long endTime)
	{
		return new HRBoostState { Profile = profile, EndTime = endTime };
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("endTime", out EndTime, 0);
		int tmp;
		coder.Get("profileId", out tmp);
		Profile = GameProfile.Instance.GetProfile<HRBoostProfile>(tmp);
		// Succeeds only when the saved id resolves to a boost profile.
		return Profile != null;
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("endTime", EndTime);
		coder.Add("profileId", Profile.ProfileId);
	}
}

public class CelebrityPlotState : LevelObjectState
{
    private Vector2 position;
    private readonly Vector2 size;

    public override Vector2 PositionOnGrid { get { return position; } set { position = value; } }
    public override Vector2 SizeOnGrid { get { return size; } }

    public CelebrityPlotState(Vector2 position, Vector2 size)
    {
        this.position = position;
        this.size = size;
    }
}
