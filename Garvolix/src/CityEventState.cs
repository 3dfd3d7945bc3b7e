/*
 * Tracks a city's event progress in four id-keyed maps (active, completed with the branch taken,
 * ready to collect, and canceled with a long value), plus a count of events started on the current
 * calendar day, and saves and loads all of it through IEncoder/IDecoder. EventStarted records a
 * start time and raises the count. The EventsStartedToday getter sets the count back to zero once
 * the current date has moved past the date of the last start. The Is* queries are membership tests
 * on the maps, and IsEventSpent combines three of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CityEventState : IMultiSerializable, IEncodable, IDecodable
{
	public Dictionary<int, CityEventData> ActiveEvents = new Dictionary<int, CityEventData>();
	/// <summary>
	/// Maps an event id to the branch it was completed with; IsEventCompletedWithBranch compares
	/// against this value.
	/// </summary>
	public Dictionary<int, int> CompletedEvents = new Dictionary<int, int>();
	public Dictionary<int, CityEventData> UncollectedEvents = new Dictionary<int, CityEventData>();
	public Dictionary<int, long> CanceledEvents = new Dictionary<int, long>();

	/// <summary>
	/// Time in seconds, as NanoTime.ConvertSecondsToDateTime reads it; compared by calendar date
	/// only.
	/// </summary>
	private long lastEventStartTime;
	private int eventsStartedToday;

	public CityEventState()
	{
	}

	/// <summary>
	/// The reset happens only here, so EventStarted keeps counting from the stored value unless
	/// this getter has been read after the day changed. Example: last start at 23:50 and a read at
	/// 00:10 the next day give dates one day apart, so Days is 1 and the count becomes 0.
	/// </summary>
	public int EventsStartedToday
	{
		get
		{
			DateTime currentDate = NanoTime.ConvertSecondsToDateTime(NanoTime.CurrentTime).Date;
			DateTime lastEventStartDate = NanoTime.ConvertSecondsToDateTime(lastEventStartTime).Date;
			if ((currentDate - lastEventStartDate).Days > 0)
			{
				eventsStartedToday = 0;
			}
			return eventsStartedToday;
		}
	}
	
	/// <summary>
	/// Does not check the date itself; the day rollover depends on the EventsStartedToday getter.
	/// </summary>
	public void EventStarted(long time)
	{
		lastEventStartTime = time;
		++eventsStartedToday;
	}

	public bool IsEventCompleted(int eventId)
	{
		return CompletedEvents.ContainsKey(eventId);
	}

	public bool IsEventCompletedWithBranch(int eventId, int branch)
	{
		if (IsEventCompleted(eventId))
		{
			return CompletedEvents[eventId] == branch;
		}
		return false;
	}

	public bool IsEventActive(int eventId)
	{
		return ActiveEvents.ContainsKey(eventId);
	}

	public bool IsEventReadyToCollect(int eventId)
	{
		return UncollectedEvents.ContainsKey(eventId);
	}

	// This includes events that were completed, are active, and ready to collect
	public bool IsEventSpent(int profileId)
	{
		return IsEventCompleted(profileId) || IsEventActive(profileId) || IsEventReadyToCollect(profileId);
	}

	/// <summary>
	/// Int-keyed maps of data are written as nested objects keyed by the id's decimal string. The
	/// canceled map is handed to the coder as it is.
	/// </summary>
	public void Encode(IEncoder coder)
	{
		coder.Add("canceledEvents", CanceledEvents);
		IEncoder uncollectedEvents = coder.CreateObject();
		foreach (KeyValuePair<int, CityEventData> pair in UncollectedEvents)
		{
			uncollectedEvents.Add(pair.Key.ToString(), pair.Value);
		}
		coder.Add("uncollectedEvents", uncollectedEvents);
		IEncoder completedEvents = coder.CreateObject();
		foreach (KeyValuePair<int, int> pair in CompletedEvents)
		{
			completedEvents.Add(pair.Key.ToString(), pair.Value);
		}
		coder.Add("completedEvents", completedEvents);

		IEncoder activeEvents = coder.CreateObject();
		foreach (KeyValuePair<int, CityEventData> pair in ActiveEvents)
		{
			activeEvents.Add(pair.Key.ToString(), pair.Value);
		}
		coder.Add("activeEvents", activeEvents);
		coder.Add("lastEventStartTime", lastEventStartTime);
		coder.Add("eventsStartedToday", eventsStartedToday);
	}

	/// <summary>
	/// Canceled and completed maps are replaced only when their key is present. The uncollected and
	/// active maps are cleared and rebuilt only when their nested object exists, so a missing
	/// section keeps the current contents.
	/// </summary>
	public bool Decode(IDecoder coder)
	{
		Dictionary<int, long> canceledEvents;
		if (coder.Get("canceledEvents", out canceledEvents))
		{
			CanceledEvents = canceledEvents;
		}

		Dictionary<int, int> completedEvents;
		if (coder.Get("completedEvents", out completedEvents))
		{
			CompletedEvents = completedEvents;
		}

		IDecoder uncollectedEvents;
		coder.Get("uncollectedEvents", out uncollectedEvents);
		if (uncollectedEvents != null)
		{
			UncollectedEvents.Clear();
			for (int i = 0; i < uncollectedEvents.Count; ++i)
			{
				string k;
				uncollectedEvents.GetKey(i, out k);
				int ActiveEventKey = NanoUtils.Utility.ParseInt(k);
				// Entries whose key parses to -1 are skipped.
				if (ActiveEventKey != -1)
				{
					CityEventData v = null;
					uncollectedEvents.Get(i, ref v);
					UncollectedEvents.Add(ActiveEventKey, v);
				}
			}
		}

		IDecoder activeEvents;
		coder.Get("activeEvents", out activeEvents);
		if (activeEvents != null)
		{
			ActiveEvents.Clear();
			for (int i = 0; i < activeEvents.Count; ++i)
			{
				string k;
				activeEvents.GetKey(i, out k);
				int ActiveEventKey = NanoUtils.Utility.ParseInt(k);
				if (ActiveEventKey != -1)
				{
					CityEventData v = null;
					activeEvents.Get(i, ref v);
					ActiveEvents.Add(ActiveEventKey, v);
				}
			}
		}
		coder.Get("lastEventStartTime", out lastEventStartTime);
		coder.Get("eventsStartedToday", out eventsStartedToday);
		return true;
	}
}
