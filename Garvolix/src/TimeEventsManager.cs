/*
 * Raises a Midnight game event once per day. Init starts a coroutine on the NanoScheduler
 * singleton that waits until the next midnight of NanoTime's clock, fires the event, then
 * schedules the next wait. Clean stops whichever wait is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TimeEventsManager
{
	private Coroutine midnightCoroutine;

	public TimeEventsManager ()
	{
	}

	public void Init()
	{
		RefreshScheduledEvents();
	}

	protected void RefreshScheduledEvents()
	{
		// Stopping the stored coroutine first keeps only one midnight wait pending when refresh
		// runs again.
		ResetMidnightCoroutine();
		InitMidnightCoroutine();
	}

	protected void InitMidnightCoroutine()
	{
		midnightCoroutine = NanoScheduler.Instance.StartCoroutine(TriggerMidnight());
	}

	protected void ResetMidnightCoroutine()
	{
		if (midnightCoroutine != null)
		{
			NanoScheduler.Instance.StopCoroutine(midnightCoroutine);
		}
	}
	
	protected IEnumerator TriggerMidnight()
	{
		var timeNow = NanoTime.ConvertSecondsToDateTime(NanoTime.CurrentTime);
        int timeToMidnight = NanoTime.SECONDS_IN_A_DAY - timeNow.Hour * NanoTime.SECONDS_IN_AN_HOUR - timeNow.Minute * 60 - timeNow.Second;
        // The wait is in real time, so Unity's time scale does not stretch it. At 22:30:15 it
        // lasts a day's seconds minus 22 hours, 30 minutes and 15 seconds.
        yield return new WaitForSecondsRealtime(timeToMidnight);
        CallMidnight();
   
        RefreshScheduledEvents();
	}

	protected void CallMidnight()
	{
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.Midnight, null));
	}

	public void Clean()
	{
		UnscheduleAllEvents();
	}

	protected void UnscheduleAllEvents()
	{
		ResetMidnightCoroutine();
	}
}
