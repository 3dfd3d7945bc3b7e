/*
 * Counts down to an end time on a Text label, redrawing once per second through the Tick
 * coroutine. Init stores the end time and an optional one-shot completion callback. The coroutine
 * is restarted by Init while the object is active and by every OnEnable, and it is stopped on
 * OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TimerLabel : BaseUIElement
{
    public Text Label;
    private long endTime;

    private System.Action completeAction;

    private Coroutine tickCoroutine;

    #region

    public void Init(long _endTime, System.Action _completeAction = null)
    {
        endTime = _endTime;

        completeAction = _completeAction;

        // Coroutines cannot start on an inactive object; while inactive, OnEnable starts ticking
        // later with the stored values.
        if (gameObject.activeInHierarchy && Label.gameObject.activeInHierarchy)
        {
            RestartCoroutine();
        }
    }

    private void RestartCoroutine()
    {
        // Stops the previous loop so two Ticks never update the label at once.
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
        }

        tickCoroutine = StartCoroutine(Tick());
    }

    #endregion

    #region UNITY

    private void OnEnable()
    {
        RestartCoroutine();
    }

    private void OnDisable()
    {
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
        }
    }

    #endregion

    #region COROUTINES
    public IEnumerator Tick()
    {
        // With no Label the loop never runs and the callback never fires.
        bool repeat = Label != null;

        while (repeat)
        {
            long now = NanoTime.CurrentTime;
            // Remaining time is endTime − now cast to int; it is zero or negative once the end is
            // reached.
            Label.text = NanoTime.TimeToString((int)(endTime - now), true);

            if (now >= endTime)
            {
                repeat = false;

                if (completeAction != null)
                {
                    // The field is cleared before the call, so the action fires once and can call
                    // Init with a new callback without that callback being wiped.
                    System.Action action = completeAction;
                    completeAction = null;
                    action();
                }
            }

            // Also waits once after the final update, then the loop ends.
            yield return new WaitForSeconds(1);
        }
    }
    
    #endregion
}
