/*
 * Runs actions later through coroutines on one scheduler object reached through the game
 * controller. An action can wait for a real-time delay, an absolute NanoTime, a condition, or the
 * end of the frame. Each Schedule method starts its coroutine and returns the enumerator, which is
 * the handle UnscheduleCoroutine needs to stop it. A null action is skipped when the wait ends.
 */
using System;
using System.Collections;

using UnityEngine;

public class NanoScheduler : MonoBehaviour 
{
	public static NanoScheduler Instance { get { return GameController.Instance.Scheduler; } }

    /// <summary>
    /// Builds a new game object named Scheduler under parent, keeping its local transform values.
    /// </summary>
    public static NanoScheduler Create(Transform parent)
	{
		var newScheduler = new GameObject().AddComponent<NanoScheduler>();
		
		newScheduler.transform.SetParent( parent, false );
		
		newScheduler.name = "Scheduler";
		
		return newScheduler;		
	}

	/// <summary>
	/// Uses unscaled real time, so a zero time scale does not hold the action back.
	/// </summary>
	public static IEnumerator ScheduleIn( Action action, float seconds )
	{
		var schedule = TriggerIn(action, seconds);

		NanoScheduler.Instance.StartCoroutine(schedule);

		return schedule;
	}

	/// <summary>
	/// seconds is an absolute NanoTime value, not a delay; a time already past runs the action
	/// on the first step.
	/// </summary>
	public static IEnumerator ScheduleAt( Action action, double seconds )
	{
        var schedule = TriggerAt(action, seconds);

        NanoScheduler.Instance.StartCoroutine(schedule);

        return schedule;
    }

    public static IEnumerator ScheduleWhen(Action action, Func<bool> condition)
    {
        var schedule = TriggerWhen(action, condition);

        NanoScheduler.Instance.StartCoroutine(schedule);

        return schedule;
    }

    public static IEnumerator ExecuteAtTheEndOfFrame(Action action)
    {
        var schedule = TriggerAtTheEndOfFrame(action);

        NanoScheduler.Instance.StartCoroutine(schedule);

        return schedule;
    }

    /// <summary>
    /// Stopping a coroutine before its wait ends means its action never runs.
    /// </summary>
    public static void UnscheduleCoroutine( IEnumerator enumerator )
    {
        NanoScheduler.Instance.StopCoroutine(enumerator);
    }
	
	private static IEnumerator TriggerIn( Action action, float seconds )
	{
		yield return new WaitForSecondsRealtime(seconds);

        if(action != null)
		    action();
	}

    private static IEnumerator TriggerAtTheEndOfFrame(Action action)
    {
        yield return new WaitForEndOfFrame();

        if (action != null)
            action();
    }

	/// <summary>
	/// With NanoTime at 100 and seconds at 105, it waits 5 real seconds and then checks again.
	/// </summary>
	private static IEnumerator TriggerAt( Action action, double seconds )
	{
		// Loops and waits again in case real time and NanoTime drift and the first wait ends
		// early.
		while ( NanoTime.CurrentTime < seconds )
		{
			yield return new WaitForSecondsRealtime((float)(seconds - NanoTime.CurrentTime));
		}

        if (action != null)
            action();
	}
	
    private static IEnumerator TriggerWhen(Action action, Func<bool> condition)
    {
        // WaitUntil evaluates condition once per frame until it returns true.
        yield return new WaitUntil(condition);

        if (action != null)
            action();
    }
}
