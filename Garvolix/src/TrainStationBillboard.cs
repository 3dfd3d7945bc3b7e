/*
 * Shows a billboard above a train station that counts down to the train whose return time is the
 * soonest one still in the future. Create binds the building and the station state, which every
 * later method reads. Update runs each frame: it finds that train, fills the dial, writes the
 * timer and gem-cost labels, and picks one of three pin images from the countdown and from whether
 * any train is ready to collect. Tapping the countdown pin flips the pin over to a speed-up panel.
 * The panel flips back after four seconds, on a background tap, or as soon as there is no
 * countdown left or a train becomes collectable.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrainStationBillboard : BillboardBaseMenu {
  
  [Header("Visible")]
  [SerializeField]
  private Image dial;

  [SerializeField]
  private CanvasGroup pin;
  
  [SerializeField]
  private Image collectionPin;

  [SerializeField]
  private Image standardPin;

  [SerializeField]
  private Image progressPin;

  [Header("Speedup")]
  [SerializeField]
  private Button back;

  [SerializeField]
  private Button speedUpButton;
  
  [SerializeField]
  private Text speedupButtonGemsLabel;
  
  [SerializeField]
  private Text timerLabel;

  private TrainStationBuildingController targetBuilding;
  
  private TrainStationState trainStationState;

  /// <summary>
  /// Scans all trains, skips any whose ReturnTime is not after now, and keeps the smallest
  /// remaining ReturnTime. Returns null when no train is still out. Example: now 100 and return
  /// times 90, 150 and 120 give 90 skipped, 150 kept, then 120 replacing it.
  /// </summary>
  private TrainState earliestTrain {
    get {
      TrainState earliestValidTrain = null;
      foreach(KeyValuePair<int, TrainState> keyValue in trainStationState.Trains) {
        if (keyValue.Value.ReturnTime > NanoTime.CurrentTime) {
          // The element we are checking is 'later' than the earliest: don't replace.
          if (earliestValidTrain != null && keyValue.Value.ReturnTime < earliestValidTrain.ReturnTime
              || earliestValidTrain == null) {
            earliestValidTrain = keyValue.Value;
          }
        }
      }
      return earliestValidTrain;
    }
  }

//-----------------------------------------------------------------------------
//  Public Methods:
//-----------------------------------------------------------------------------
  public static TrainStationBillboard Create(TrainStationBuildingController station) {
    TrainStationBillboard menu = BillboardBaseMenu.Load<TrainStationBillboard>();
    menu.TrackedObject = station.gameObject;
    menu.targetBuilding = station;
    menu.Offset = station.GetTopPosition();
    menu.trainStationState = GameState.Instance.TasksState.TrainStation;
    return menu;
  }

  private void Update() {
    TrainState trainState = earliestTrain;
    // With no train out, the remaining time is 0, which the rest of Update treats as "no
    // countdown".
    float remainingTime = trainState == null ? 0f : (float)(trainState.ReturnTime - NanoTime.CurrentTime);
    if (remainingTime > 0) {
      // Fraction of the waiting time already elapsed. Example: a WaitingTime of 60 with 15
      // remaining gives a fill of 0.75.
      dial.fillAmount = 1 - remainingTime / earliestTrain.Profile.WaitingTime;
      // Rounding up means a remaining 0.3 s still shows as 1 second instead of 0.
      timerLabel.text = NanoTime.TimeToString(Mathf.CeilToInt(remainingTime), true);
      speedupButtonGemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime).ToString();
    }
    bool isAnyTrainCollectable = IsAnyTrainCollectable();
    // Skips the pin swap only when the progress pin is already showing, a countdown is running and
    // nothing is collectable, which is the state the swap would produce anyway. Every other case
    // re-applies the pins.
    if (isAnyTrainCollectable && progressPin.IsActive()
      || remainingTime > 0 != progressPin.IsActive()
      || !progressPin.IsActive()
    ) {
      // Exactly one pin stays active. The collection pin wins when anything is collectable, then
      // the progress pin while a countdown runs, else the standard pin.
      collectionPin.gameObject.SetActive(isAnyTrainCollectable);
      standardPin.gameObject.SetActive(remainingTime <= 0 && !isAnyTrainCollectable);
      progressPin.gameObject.SetActive(remainingTime > 0 && !isAnyTrainCollectable);
    }
    // back.interactable is true only after the flip-to-speed-up sequence has completed. It is
    // cleared again when the flip back starts, so the flip back is not restarted every frame.
    if (isAnyTrainCollectable || remainingTime <= 0) {
      if (back.interactable) {
        FlipFromSpeedup();
      }
    }
  }

  /// <summary>
  /// Returns on the first train that is ready to collect. An empty train collection gives false.
  /// </summary>
  private bool IsAnyTrainCollectable() {
    foreach(KeyValuePair<int, TrainState> keyValue in trainStationState.Trains) {
      if (keyValue.Value.IsReadyToCollect) {
        return true;
      }
    }
    return false;
  }

  public override void RefreshOffset() {
    Offset = targetBuilding.GetTopPosition();
  }
  
//-----------------------------------------------------------------------------
//  Button Handlers:
//-----------------------------------------------------------------------------
  public void OnPinTapped() {
    targetBuilding.OnTap();
  }

  public void OnCountdownPinTapped() {
    FlipToSpeedup();
  }

  public void OnSpeedupButtonTapped() {
    TrainState state = earliestTrain;
  }

  public void OnSpeedupBackgroundTapped() {
    FlipFromSpeedup();
  }

//-----------------------------------------------------------------------------
//  Tweens:
//-----------------------------------------------------------------------------
  protected void FlipToSpeedup() {
    // The pin is made non-interactable so it cannot be tapped mid-flip. Back's X scale is zeroed
    // so it can grow in from nothing.
    pin.interactable = false;
    speedUpButton.transform.localScale = Vector3.zero;
    back.transform.localScale = new Vector3(0, back.transform.localScale.y, back.transform.localScale.z);

    timerLabel.gameObject.SetActive(true);
    speedUpButton.gameObject.SetActive(true);
    
    // Squashes the pin to X -0.2 over 0.3 s, swaps pin for back, then grows back to X 1 over 0.3
    // s. At the same time the speed-up button scales up over 0.2 s. Back accepts taps only once
    // the whole sequence is done.
    DOTween.Sequence()
      .Append(
        pin.transform
          .DOScaleX(-0.2f, 0.3f)
          .SetEase(Ease.InBack)
      )
      .AppendCallback(() => {
        // ← Switch the button
        pin.gameObject.SetActive(false);
        back.gameObject.SetActive(true);
      })
      .Append(
        back.transform
            .DOScaleX(1, 0.3f)
            .SetEase(Ease.OutBack)
      )
      .Join(
        speedUpButton.transform
            .DOScale(new Vector3(1.666666f/2, 1.66666f/2, 1), 0.2f)
            .SetEase(Ease.OutBack)
      )
      .OnComplete(() => {
        back.interactable = true;
      });

    // Schedules the automatic flip back four seconds later, called by method name.
    Invoke("FlipFromSpeedup", 4);
  }

  protected void FlipFromSpeedup() {
    back.interactable = false;
    // The pin's X scale is set to 0 so it grows back in after the swap.
    pin.transform.localScale = new Vector3(0, 1, 1);
    DOTween.Sequence()
      .Append(
        back.transform
          .DOScaleX(-0.2f, 0.3f)
          .SetEase(Ease.InBack)
      )
      .AppendCallback(() => {
        speedUpButton.gameObject.SetActive(false);
        timerLabel.gameObject.SetActive(false);
        back.gameObject.SetActive(false);
        pin.gameObject.SetActive(true);
      })
      .Append(
        pin.transform
            .DOScaleX(1, 0.3f)
            .SetEase(Ease.OutBack)
      )
      .OnComplete(() => {
        pin.interactable = true;
      });

    // Drops any pending automatic flip, so a manual flip back is not followed by a second one.
    CancelInvoke("FlipFromSpeedup");
  }

  public override void Close() {
    // Cancels the scheduled flip back so it cannot fire after the menu has closed.
    CancelInvoke("FlipFromSpeedup");
    base.Close();
  }
}
