/*
 * Floats a pin over the airport building that tracks the celebrity orders. Update picks the order
 * that ends soonest, drives the dial, timer and gem cost from it, and shows one of three pins:
 * collect, idle or countdown. Tapping the countdown pin flips the billboard to a speedup face with
 * DOTween. That face flips back on its own after four seconds, on a background tap, or once
 * nothing is counting down. back.interactable also serves as the flag that the speedup face is
 * fully shown.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AirportBillboard : BillboardBaseMenu {
    [SerializeField, Header("Visible")]
    private Image dial; 

    [SerializeField]
    private CanvasGroup pin;

    [SerializeField] 
    private Image collectionPin, standardPin, progressPin;

    [SerializeField, Header("Speedup")]
    private Button back, speedUpButton;
    [SerializeField]
    private Text speedupButtonGemsLabel, timerLabel;

    private AirportBuildingController targetBuilding;
    private AirportState airportState;

    /// <summary>
    /// Starts with the first celebrity. A later one replaces it only when its order is still
    /// running and either the held celebrity has no order or the later order ends sooner. Example:
    /// the first has no order, the second ends 30 ahead and the third 10 ahead, so the result is
    /// the third. Returns null only when the list is empty.
    /// </summary>
    private CelebrityState earliestCelebrity {
        get {
            CelebrityState celebrity = null;
            foreach (var state in airportState.Celebrities) {
                if (celebrity == null) {
                    celebrity = state;
                } else if (state.OngoingOrder != null && state.OngoingOrder.OrderEndTime > NanoTime.CurrentTime) {
                    if (celebrity.OngoingOrder == null || state.OngoingOrder.OrderEndTime < celebrity.OngoingOrder.OrderEndTime) {
                        celebrity = state;
                    }
                }
            }

            return celebrity;
        }
    }

    /// <summary>
    /// Factory that links the billboard to its building. Update and earliestCelebrity read
    /// airportState, so a billboard needs these fields set before its first frame.
    /// </summary>
    public static AirportBillboard Create(AirportBuildingController station) {
        AirportBillboard billboard = Load<AirportBillboard>();
        billboard.TrackedObject = station.gameObject;
        billboard.targetBuilding = station;

        billboard.Offset = station.GetTopPosition();
        billboard.airportState = GameState.Instance.TasksState.Airport;

        return billboard;
    }

    private void Update() {
        CelebrityState celebrity = earliestCelebrity;
        if (celebrity != null) {
            // Zero when the chosen celebrity has no order; the steps below treat that like a
            // finished countdown.
            float timeToFinish = celebrity.OngoingOrder != null ? (float)(celebrity.OngoingOrder.OrderEndTime - NanoTime.CurrentTime) : 0;

            if (timeToFinish > 0) {
                // The fill grows as time runs out: 100 left of a 400 duration gives 1 - 100/400 =
                // 0.75.
                dial.fillAmount = 1 - timeToFinish / earliestCelebrity.OngoingOrder.Profile.Duration;
                // Rounded up, so the label never shows zero while time remains.
                timerLabel.text = NanoTime.TimeToString(Mathf.CeilToInt(timeToFinish));
                speedupButtonGemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(timeToFinish).ToString();
            }

            bool anyCollectible = IsAnyOrderCollectable();
            // Always true while the progress pin is hidden. While it is shown, this is true only
            // if something is collectible or the countdown is over, so the pins are left alone
            // while the countdown pin is correctly up.
            if (anyCollectible && progressPin.IsActive() || timeToFinish > 0 != progressPin.IsActive() || !progressPin.IsActive()) {
                // The three flags never overlap: the collect pin wins, then the countdown pin, and
                // otherwise the standard pin shows.
                collectionPin.gameObject.SetActive(anyCollectible);
                standardPin.gameObject.SetActive(timeToFinish <= 0 && !anyCollectible);
                progressPin.gameObject.SetActive(timeToFinish > 0 && !anyCollectible);
            }

            // Nothing is left to speed up, so the speedup face is closed if it is fully shown.
            if (anyCollectible || timeToFinish <= 0) {
                if (back.interactable)
                    FlipFromSpeedup();
            }
        }
    }

    private bool IsAnyOrderCollectable() {
        foreach (var state in airportState.Celebrities) {
            if (state.OngoingOrder != null && state.OngoingOrder.IsReadyToCollect)
                return true;
        }
        return false;
    }

    #region Base Overrides

    public override void RefreshOffset() {
        Offset = targetBuilding.GetTopPosition();
    }

    #endregion

    #region Event Handlers

    public void OnPinTapped() {
        targetBuilding.OnTap();
    }

    public void OnCountdownPinTapped() {
        FlipToSpeedup();
    }

    public void OnSpeedupButtonTapped() {
        CelebrityState celebrity = earliestCelebrity;
        if (celebrity != null) {
            StateManager.Instance.AirportOrderSpeedup(celebrity);
        }
    }

    public void OnSpeedupBackgroundTapped() {
        FlipFromSpeedup();
    }

    #endregion

    #region Private Methods

    protected void FlipToSpeedup() {
        // Blocks repeat taps while the flip runs; the final callback of FlipFromSpeedup turns it
        // back on.
        pin.interactable = false;
        speedUpButton.transform.localScale = Vector3.zero;
        // The back and the button start collapsed so the tweens can grow them in; the back keeps
        // its Y and Z scale.
        back.transform.localScale = new Vector3(0, back.transform.localScale.y, back.transform.localScale.z);
        timerLabel.gameObject.SetActive(true);
        speedUpButton.gameObject.SetActive(true);

        // The pin squashes on X past zero to -0.2, which reads as a flip. Then the faces swap, and
        // the back grows to 1 while the button scales up alongside it. The back becomes
        // interactable only after all of this ends.
        DOTween.Sequence()
            .Append(pin.transform.DOScaleX(-0.2f, 0.3f).SetEase(Ease.InBack)).AppendCallback(delegate {
                pin.gameObject.SetActive(false);
                back.gameObject.SetActive(true);
            }).Append(back.transform.DOScaleX(1, 0.3f).SetEase(Ease.OutBack)).Join(speedUpButton.transform.DOScale(new Vector3(0.833333f, 0.83333f, 1f), 0.2f).SetEase(Ease.OutBack)).OnComplete(delegate {
                back.interactable = true;
            });

        // Returns to the pin after four seconds; FlipFromSpeedup and Close cancel this.
        Invoke("FlipFromSpeedup", 4f);
    }

    protected void FlipFromSpeedup() {
        back.interactable = false;
        // The pin starts flat on X so the second tween unfolds it.
        pin.transform.localScale = new Vector3(0, 1, 1);
        DOTween.Sequence()
            .Append(back.transform.DOScaleX(-0.2f, 0.3f).SetEase(Ease.InBack)).AppendCallback(delegate {
                speedUpButton.gameObject.SetActive(false);
                timerLabel.gameObject.SetActive(false);
                back.gameObject.SetActive(false);
                pin.gameObject.SetActive(true);
            }).Append(pin.transform.DOScaleX(1, 0.3f).SetEase(Ease.OutBack)).OnComplete(delegate {
                pin.interactable = true;
            });

        // Drops any pending auto-return so a manual flip is not followed by a second one.
        CancelInvoke("FlipFromSpeedup");
    }

    public override void Close() {
        // Keeps the auto-return from firing on a closed billboard.
        CancelInvoke("FlipFromSpeedup");
        base.Close();
    }

    #endregion
}
