/*
 * Points a tutorial arrow at an anchor Transform and takes it away once the guide step is done.
 * AnchorArrow attaches to the anchor and hooks the anchor's Button if it has one. Setup then
 * applies color, offset, direction and delay, and puts the arrow in Ready. Update runs a state
 * machine: Ready waits for the animator, Opening waits out the delay before showing the arrow, and
 * Active follows the anchor. Close may come from a button click, a matching subscribed event, the
 * anchor disappearing, or walkthrough drift. When the animator is initialized, the state stays
 * Closing until Close_Done destroys the object.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class TutorialArrow : MonoBehaviour
{
    /// <summary>
    /// How long, in seconds, the Active state keeps following the anchor before walkthrough
    /// stillness checks begin.
    /// </summary>
    private const float CertaintyTime = 2f;

    public enum ArrowColor
    {
        Yellow,
        Green
    }

    public enum ArrowDirection
    {
        Down,
        Up,
        Left,
        Right
    }

    /// <summary>
    /// Key names for GuideParameters; Setup(GuideParameters) reads the same strings, written as
    /// literals.
    /// </summary>
    private static class ArrowParameters
    {
        public const string Direction = "direction";
        public const string Offset = "offset";
        public const string Color = "color";
        public const string Walkthrough = "walkthrough";
        public const string Delay = "delay";
        public const string StayOnScreen = "stayOnScreen";
    }

    /// <summary>
    /// Flow is Inactive, then Ready (set by Setup), Opening, Active, Closing, and back to Inactive
    /// in Close_Done just before destruction.
    /// </summary>
    private enum ArrowState
    {
        Ready,
        Opening,
        Active,
        Closing,
        Inactive
    }

    [SerializeField]
    private Transform rotationHolder;

    [SerializeField]
    private Transform offsetHolder;

    [SerializeField]
    private GameObject greenArrow;

    [SerializeField]
    private GameObject yellowArrow;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// After the certainty window, a walkthrough arrow stops following once the anchor has held
    /// still, and closes if the anchor then drifts more than 0.5 units away.
    /// </summary>
    public bool IsWalkthrough;

    /// <summary>
    /// Read only by CloseIfShouldntStayOnScreen.
    /// </summary>
    public bool StayOnScreen;

    private Transform anchor;

    private Button button;

    private Vector3 previousPosition;

    /// <summary>
    /// Setup sets this true; StateActive latches it false the first time the anchor's position
    /// matches the previous frame's, and no other shown code sets it back to true.
    /// </summary>
    private bool isAnchorMoving = true;

    /// <summary>
    /// Starts as Inactive, so Close does nothing on an arrow that Setup has not prepared.
    /// </summary>
    private ArrowState state = ArrowState.Inactive;

    private float certaintyTimer;

    private float delayTime;

    private float delayTimer;

    /// <summary>
    /// Gives back an unanchored instance; the caller still has to call a public AnchorArrow so that
    /// Setup moves it out of Inactive.
    /// </summary>
    public static TutorialArrow Create()
    {
        return Object.Instantiate(Assets.Load<TutorialArrow>("Prefabs/Tutorial Arrow"));
    }

    public void AnchorArrow(Transform anchorTransform, GuideParameters parameters)
    {
        AnchorArrow(anchorTransform);
        Setup(parameters);
    }

    public void AnchorArrow(Transform anchorTransform, ArrowDirection direction, Vector2 offset, ArrowColor color, bool isWalkthrough, float delay, bool stayOnScreen)
    {
        AnchorArrow(anchorTransform);
        Setup(direction, offset, color, isWalkthrough, delay, stayOnScreen);
    }

    /// <summary>
    /// Removes the listener from the previous anchor's button first, so re-anchoring never leaves a
    /// stale click handler; a null anchorTransform throws at the position copy.
    /// </summary>
    private void AnchorArrow(Transform anchorTransform)
    {
        if (button != null)
        {
            button.onClick.RemoveListener(ButtonClicked);
        }
        anchor = anchorTransform;
        base.transform.position = anchor.position;
        button = anchor.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(ButtonClicked);
        }
    }

    private void Setup(GuideParameters parameters)
    {
        // Missing keys fall back to Down, zero offset, Yellow, not walkthrough, no delay, and not
        // staying on screen.
        Setup(parameters.GetEnum("direction", ArrowDirection.Down), parameters.Get("offset", Vector2.zero), parameters.GetEnum("color", ArrowColor.Yellow), parameters.Get("walkthrough", fallback: false), parameters.GetFloat("delay", 0f), parameters.Get("stayOnScreen", fallback: false));
    }

    private void Setup(ArrowDirection direction, Vector2 offset, ArrowColor color, bool isWalkthrough, float delay, bool stayOnScreen)
    {
        // Each enum value matches exactly one of the two checks, so only one arrow graphic is
        // shown.
        yellowArrow.SetActive(color == ArrowColor.Yellow);
        greenArrow.SetActive(color == ArrowColor.Green);
        offsetHolder.localPosition = offset;
        IsWalkthrough = isWalkthrough;
        StayOnScreen = stayOnScreen;
        animator.Rebind();
        // Up and Down rotate by plus or minus 90 degrees around Z, Left mirrors the X scale
        // instead of rotating by 180 degrees, and Right is the unrotated base pose.
        switch (direction)
        {
            case ArrowDirection.Down:
                rotationHolder.localScale = Vector3.one;
                rotationHolder.localEulerAngles = new Vector3(0f, 0f, -90f);
                break;
            case ArrowDirection.Up:
                rotationHolder.localScale = Vector3.one;
                rotationHolder.localEulerAngles = new Vector3(0f, 0f, 90f);
                break;
            case ArrowDirection.Left:
                rotationHolder.localScale = new Vector3(-1f, 1f, 1f);
                rotationHolder.localEulerAngles = Vector3.zero;
                break;
            case ArrowDirection.Right:
                rotationHolder.localScale = Vector3.one;
                rotationHolder.localEulerAngles = Vector3.zero;
                break;
        }
        // Resetting the tracking lets a reused arrow begin a fresh certainty window from its
        // current position.
        isAnchorMoving = true;
        previousPosition = base.transform.position;
        certaintyTimer = 0f;
        // The floor keeps the wait above zero: with delay 0 and a 0.016 s frame, delayTimer 0.016
        // exceeds 0.01 and the arrow opens on the first Opening frame.
        delayTime = Mathf.Max(0.01f, delay);
        delayTimer = 0f;
        animator.Rebind();
        state = ArrowState.Ready;
        // The object is active so Update runs, but the visible arrow under offsetHolder stays
        // hidden until StateOpening turns it on.
        base.gameObject.SetActive(true);
        offsetHolder.gameObject.SetActive(false);
    }

    /// <summary>
    /// The subscription is one-off, and the closure keeps parameters so that EventTriggered can
    /// compare them against the event's data.
    /// </summary>
    public void SubscribeTo(GameEvent ge, GuideParameters parameters)
    {
        EventManager.Instance.Subscribe(EventSubscription.Create(ge, delegate (EventData data)
        {
            EventTriggered(data, parameters);
        }), oneOff: true);
    }

    /// <summary>
    /// Every parameter other than "event" is an expected value, and the arrow closes only if none
    /// of them conflict. A null event value counts as a match. Ints become doubles, so an expected
    /// 3 equals an event value 3.0. Example: expected building "farm" with event building "mill"
    /// leaves the arrow open.
    /// </summary>
    private void EventTriggered(EventData data, GuideParameters parameters)
    {
        bool shouldClose = true;
        foreach (KeyValuePair<string, object> item in parameters.Dictionary)
        {
            if (item.Key != "event")
            {
                object eventValue = data.Get<object>(item.Key);
                object expectedValue = item.Value;
                if (eventValue is int)
                {
                    eventValue = System.Convert.ToDouble(eventValue);
                }
                if (expectedValue is int)
                {
                    expectedValue = System.Convert.ToDouble(expectedValue);
                }
                if (eventValue != null && !expectedValue.Equals(eventValue))
                {
                    shouldClose = false;
                    break;
                }
            }
        }
        if (shouldClose)
        {
            Close();
        }
    }

    private void Update()
    {
        // A destroyed or hidden anchor closes the arrow; Closing is excluded because it is already
        // in progress, and the Closing and Inactive states have no per-frame work.
        if ((anchor == null || !anchor.gameObject.activeInHierarchy) && state != ArrowState.Closing)
        {
            Close();
        }
        else
        {
            switch (state)
            {
                case ArrowState.Ready:
                    StateReady();
                    break;
                case ArrowState.Opening:
                    StateOpening();
                    break;
                case ArrowState.Active:
                    StateActive();
                    break;
            }
        }
    }

    private void StateReady()
    {
        // Waits until the animator is initialized, then sets Opened to false so that opening
        // starts from the closed pose.
        if (animator.isInitialized)
        {
            animator.SetBool("Opened", value: false);
            state = ArrowState.Opening;
        }
    }

    private void StateOpening()
    {
        delayTimer += Time.deltaTime;
        // Example: delay 1 at 60 fps opens after about 61 frames, once the accumulated time passes
        // 1 second.
        if (delayTimer > delayTime)
        {
            offsetHolder.gameObject.SetActive(true);
            animator.SetBool("Opened", value: true);
            state = ArrowState.Active;
        }
    }

    private void StateActive()
    {
        certaintyTimer += Time.deltaTime;
        // For the first 2 seconds the arrow follows the anchor unconditionally and records its
        // position, so layout movement right after opening is tolerated.
        if (certaintyTimer < CertaintyTime)
        {
            previousPosition = anchor.position;
            base.transform.position = anchor.position;
        }
        else if (IsWalkthrough)
        {
            // A single still frame latches isAnchorMoving to false; from then on the arrow stays
            // where it is, and an anchor moving more than 0.5 units away (for example, scrolled)
            // closes it.
            if (anchor.position == previousPosition)
            {
                isAnchorMoving = false;
            }
            if (isAnchorMoving)
            {
                base.transform.position = anchor.position;
            }
            else if (Vector3.Distance(anchor.position, base.transform.position) > 0.5f)
            {
                Close();
                return;
            }
            previousPosition = anchor.position;
        }
        else
        {
            // Non-walkthrough arrows keep following the anchor for as long as they are active.
            base.transform.position = anchor.position;
        }
    }

    private void ButtonClicked()
    {
        // Clicks are ignored in Ready, before the open animation starts, and while already
        // Closing; Close itself ignores Inactive.
        if (state != ArrowState.Ready && state != ArrowState.Closing)
        {
            Close();
        }
    }

    public void CloseIfShouldntStayOnScreen()
    {
        if (!StayOnScreen)
        {
            Close();
        }
    }

    public void Close()
    {
        // Repeated calls do nothing; clearing anchor stops any further following.
        if (state != ArrowState.Closing && state != ArrowState.Inactive)
        {
            state = ArrowState.Closing;
            anchor = null;
            // With an initialized animator, the close plays through Opened being set to false and
            // the object survives until Close_Done; without one there is nothing to animate, so
            // the close finishes at once.
            if (animator.isInitialized)
            {
                if (button != null)
                {
                    button.onClick.RemoveListener(ButtonClicked);
                    button = null;
                }
                animator.SetBool("Opened", value: false);
            }
            else
            {
                Close_Done();
            }
        }
    }

    public void Close_Done()
    {
        // Acts only while Closing, so stray or repeated calls in other states have no effect.
        if (state == ArrowState.Closing)
        {
            state = ArrowState.Inactive;
            Object.Destroy(base.gameObject);
        }
    }
}
