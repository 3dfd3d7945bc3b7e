using System;
using System.Collections;

using UnityEngine;

public class WelterenScheduler : MonoBehaviour 
{
	/// <summary>
	/// Resolved through GameController each time; the scheduler must exist there before any
	/// Schedule call.
	/// </summary>
	public static WelterenScheduler Instance { get { return GameController.Instance.Scheduler; } }

    public static WelterenScheduler Create(Transform parent)
	{
		var newScheduler = new GameObject().AddComponent<WelterenScheduler>();
		
		newScheduler.transform.SetParent( parent, false );
		
		newScheduler.name = "Scheduler";
		
		return newScheduler;		
	}

	/// <summary>
	/// Returns the started coroutine so UnscheduleCoroutine can stop it. Uses real time, so pausing
	/// timeScale does not delay it.
	/// </summary>
	public static IEnumerator ScheduleIn( Action action, float seconds )
	{
		var schedule = TriggerIn(action, seconds);

		WelterenScheduler.Instance.StartCoroutine(schedule);

		return schedule;
	}

	/// <summary>
	/// seconds is an absolute WelterenTime value, not a delay; a time already past runs the action
	/// on the first step.
	/// </summary>
	public static IEnumerator ScheduleAt( Action action, double seconds )
	{
        var schedule = TriggerAt(action, seconds);

        WelterenScheduler.Instance.StartCoroutine(schedule);

        return schedule;
    }

    public static IEnumerator ScheduleWhen(Action action, Func<bool> condition)
    {
        var schedule = TriggerWhen(action, condition);

        WelterenScheduler.Instance.StartCoroutine(schedule);

        return schedule;
    }

    public static IEnumerator ExecuteAtTheEndOfFrame(Action action)
    {
        var schedule = TriggerAtTheEndOfFrame(action);

        WelterenScheduler.Instance.StartCoroutine(schedule);

        return schedule;
    }

    public static void UnscheduleCoroutine( IEnumerator enumerator )
    {
        WelterenScheduler.Instance.StopCoroutine(enumerator);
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

	private static IEnumerator TriggerAt( Action action, double seconds )
	{
		// Loops and waits again in case real time and WelterenTime drift and the first wait ends
		// early.
		while ( WelterenTime.CurrentTime < seconds )
		{
			yield return new WaitForSecondsRealtime((float)(seconds - WelterenTime.CurrentTime));
		}

        if (action != null)
            action();
	}
	
    private static IEnumerator TriggerWhen(Action action, Func<bool> condition)
    {
        yield return new WaitUntil(condition);

        if (action != null)
            action();
    }
}
