/*
 * Base for billboards that count down a station's construction. Subclasses supply the duration,
 * end time and state checks; Init runs from Start and OnEnable, and Refresh then starts the
 * Countdown coroutine or shows the completed icon. When the countdown ends, the subclass state is
 * updated and the billboard closes. Tapping the pin during construction flips it into speed-up
 * controls, which flip back on a tap or after 4 s.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class StationConstructionBillboard : BillboardBaseMenu
{
    [Header("Visible"), SerializeField]
    private Image dial;
    [SerializeField]
    private Button pin;
    [SerializeField]
    private Image completedIcon;
    [SerializeField]
    private Image progressIcon;
    [Header("Speedup"), SerializeField]
    private Button back;
    [SerializeField]
    protected Button speedupButton;
    [SerializeField]
    private Text speedupButtonGemsLabel;
    [SerializeField]
    private Text speedupRemainingTime;

    [Header("Hacks"), SerializeField]
    private GameObject indirection;

    private float duration;
    private long endTime;

    private Coroutine currentCoroutine = null;

    private void Start()
    {
        Init();
    }
        
    /// <summary>
    /// Unity calls OnEnable before Start, so on first use Init runs twice; Refresh stops the
    /// earlier coroutine, so only one countdown keeps running.
    /// </summary>
    private void Init()
    {
        if (BuildingReady() && InitState())
        {
            duration = Duration;
            // Keeps Countdown from dividing by zero when computing the dial fill.
            if (duration == 0)
            {
                duration = 0.1f;
            }
            endTime = EndTime;
            pin.gameObject.SetActive(true);
            back.gameObject.SetActive(false);
            back.interactable = false;

            Refresh();
        }
    }

    public void Refresh()
    {
        if (!InitState())
        {
            return;
        }

        // Keeps at most one countdown running on each refresh.
        StopCurrentCoroutine();

        if (IsInConstruction())
        {
            if (IsReadyToOpen())
            {
                completedIcon.gameObject.SetActive(true);
                progressIcon.gameObject.SetActive(false);
                SetEndedIfNecessary();
            }
            else
            {
                currentCoroutine = StartCoroutine(Countdown());
                completedIcon.gameObject.SetActive(false);
                progressIcon.gameObject.SetActive(true);
                dial.fillAmount = 0;
            }
        }
    }
    
    /// <summary>
    /// Each frame the dial fills to 1 - remaining/duration: with duration 100 and 25 left it shows
    /// 0.75. The remaining time is read after the labels are drawn, so they lag the clock by one
    /// frame.
    /// </summary>
    private IEnumerator Countdown()
    {
        float remainingTime = RecalculateRemainingTime();

        while (!IsReadyToOpen())
        {
            dial.fillAmount = 1 - remainingTime / duration;
            speedupRemainingTime.text = NanoTime.TimeToString(Mathf.CeilToInt(remainingTime), true);
            speedupButtonGemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime).ToString();
            remainingTime = RecalculateRemainingTime();
            yield return null;
        }
        completedIcon.gameObject.SetActive(true);
        progressIcon.gameObject.SetActive(false);
        SetEndedIfNecessary();
    }

    private float RecalculateRemainingTime()
    {
        return endTime - NanoTime.CurrentTime;
    }

    protected override void OnDisable()
    {
        StopCurrentCoroutine();
        base.OnDisable();
    }

    private void OnEnable()
    {
        Init();
    }

    private void StopCurrentCoroutine()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
            currentCoroutine = null;
        }
    }

    /// <summary>
    /// Runs whenever construction is ready, not only on change: it updates state, hides both
    /// buttons and closes the billboard.
    /// </summary>
    protected void SetEndedIfNecessary()
    {
        UpdateState();
        pin.gameObject.SetActive(false);
        back.gameObject.SetActive(false);
        Close();
    }

    /// <summary>
    /// Disabling the Animator stops it from overriding the pin's scale, which is then reset to
    /// normal.
    /// </summary>
    public void OnEntryAnimationEnded()
    {
        GetComponent<Animator>().enabled = false;
        pin.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void OnConstructionPinClicked()
    {
        if (!IsReadyToOpen())
        {
            OnDuringConstructionClicked();
        }
    }

    protected void OnDuringConstructionClicked()
    {
        pin.interactable = false;
        speedupButton.transform.localScale = Vector3.zero;
        back.transform.localScale = new Vector3(0f, back.transform.localScale.y, back.transform.localScale.z);
        speedupButton.gameObject.SetActive(true);

        // The pin shrinks past zero to -0.2, then the back button and speed-up button grow in;
        // back accepts clicks only after the sequence completes.
        Sequence s = DOTween.Sequence()
            .Append(pin.transform.DOScaleX(-0.2f, 0.3f)
            .SetEase(Ease.InBack))
            .AppendCallback(delegate ()
            {
                pin.gameObject.SetActive(false);
                back.gameObject.SetActive(true);
            })
                .Append(back.transform.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack))
            .Join(speedupButton.transform.DOScale(new Vector3(0.833333f, 0.83333f, 1), 0.2f).SetEase(Ease.OutBack))
            .OnComplete(
                delegate ()
                {
                    back.interactable = true;
                }
            );

        // Reverts automatically after 4 s unless a tap or Close cancels it first.
        Invoke("OnSpeedupBackgroundClicked", 4f);
    }

    public void OnSpeedupBackgroundClicked()
    {
        back.interactable = false;
        // The pin starts at zero width so it can grow back in once the speed-up controls are
        // hidden.
        pin.transform.localScale = new Vector3(0f, 1f, 1f);

        Sequence s = DOTween.Sequence()
            .Append(back.transform.DOScaleX(-0.2f, 0.3f)
            .SetEase(Ease.InBack))
            .AppendCallback(delegate ()
            {
                speedupButton.gameObject.SetActive(false);
                back.gameObject.SetActive(false);
                pin.gameObject.SetActive(true);
            })
                .Append(pin.transform.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack))
            .OnComplete(
                delegate ()
                {
                    pin.interactable = true;
                }
            );

        CancelInvoke("OnSpeedupBackgroundClicked");
    }

    public override void Close()
    {
        CancelInvoke("OnSpeedupBackgroundClicked");
        base.Close();
    }

    protected abstract float Duration { get; }
    protected abstract long EndTime { get; }

    protected abstract bool BuildingReady();
    protected abstract bool InitState();
    protected abstract bool IsInConstruction();
    protected abstract bool IsReadyToOpen();
    protected abstract void UpdateState();

    /// <summary>
    /// The wrapped content shows only when the billboard is both visible and prioritized.
    /// </summary>
    public override void SetVisible(bool isVisible)
    {
        indirection.SetActive(isVisible && IsPrioritized);
    }
}
