/*
 * Shows construction progress above a building whose state holds a Construction entry, and
 * finishes that construction once its EndTime passes. Start closes at once when there is no
 * construction. Otherwise it caches the upgrade duration and calls Refresh, which either ends the
 * construction immediately or starts a per-frame Countdown coroutine. When the countdown runs out,
 * SetEndedIfNecessary marks the phase Ended, raises an event, notifies the building and closes the
 * billboard. OnDisable stops the coroutine and OnEnable calls Refresh again, so the countdown
 * resumes after the object is toggled. Tapping the pin flips to a speed-up panel, which flips back
 * after four seconds or on a background tap.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public  class UnderConstructionBillboard : BillboardBaseMenu {

  [Header("Visible")]
  [SerializeField]
  private Image dial;

  [SerializeField]
  private Button pin;

  [SerializeField]
  private Image completedIcon;

  [SerializeField]
  private Image progressIcon;

  [Header("Speedup")]
  [SerializeField] 
  private Button back;

  [SerializeField]
  private Button speedupButton;

  [SerializeField]
  private Text speedupButtonGemsLabel;

  [SerializeField]
  private Text speedupRemainingTime;
  
  [Header("Hacks")]
  [SerializeField]
  private GameObject indirection;

  private BuildingController targetBuilding;
  /// <summary>
  /// Total construction length, used as the dial's denominator.
  /// </summary>
  private float duration;

  public override int ZOffset {
    get { return -12; }
  }

  /// <summary>
  /// Handle to the running Countdown, kept so that Refresh and OnDisable can stop it and only one
  /// countdown runs at a time.
  /// </summary>
  private Coroutine currentCoroutine;

//-----------------------------------------------------------------------------
// Public Methods
//-----------------------------------------------------------------------------
  public static UnderConstructionBillboard Create(BuildingController levelObject) {
    UnderConstructionBillboard menu = BillboardBaseMenu.Load<UnderConstructionBillboard>();
    menu.TrackedObject = levelObject.gameObject;
    menu.targetBuilding = levelObject;
    menu.Offset = levelObject.GetTopPosition();
    return menu;
  }

  private void Start() {
    // If the construction has been completed already, absolve this object of existence.
    if (targetBuilding.State.Construction == null) {
      Close();
      return;
    }

    duration = targetBuilding.State.Construction.Upgrade.Duration;

    // Replaces a zero duration so the dial division in Countdown does not divide by zero.
    if (duration == 0) {
      duration = 0.1f;
    }

    // Residential buildings get no pin, and with it no way into the speed-up panel.
    pin.gameObject.SetActive(targetBuilding.Profile.Type != LevelObjectProfile.ObjectType.Residential);
    back.gameObject.SetActive(false);
    // Back stays non-interactable until a flip-to-speed-up sequence completes.
    back.interactable = false;

    Refresh();
  }

  protected override void OnDisable() {
    StopCurrentCoroutine();
    base.OnDisable();
  }

  private void OnEnable() {
    // Skipped while no building is set; Start performs the first Refresh.
    if (targetBuilding != null) {
      Refresh();
    }
  }

  public void Refresh() {
    // Stops any earlier countdown so repeated refreshes do not stack coroutines.
    StopCurrentCoroutine();
    // If the construction has been completed already, display the build reward
    if (targetBuilding.State.Construction != null) {
      // The comparison is strict. When now equals EndTime, the countdown branch runs, Countdown
      // finds 0 remaining, skips its loop and ends the construction right inside StartCoroutine.
      if (NanoTime.CurrentTime > targetBuilding.State.Construction.EndTime) {
        completedIcon.gameObject.SetActive(true);
        progressIcon.gameObject.SetActive(false);
        SetEndedIfNecessary();
      } else {
        currentCoroutine = StartCoroutine(Countdown());
        completedIcon.gameObject.SetActive(false);
        progressIcon.gameObject.SetActive(true);
        // Resets the dial before the coroutine's first frame.
        dial.fillAmount = 0;
      }
    }
  }

  private void StopCurrentCoroutine() {
    if (currentCoroutine != null) {
      StopCoroutine(currentCoroutine);
      currentCoroutine = null;
    }
  }

  private IEnumerator Countdown() {
    // Each frame it updates the dial, the timer and the gem cost, then re-reads the time. Example:
    // a duration of 120 with 30 s left fills the dial to 0.75. Because EndTime is re-read every
    // frame, a change to it during the countdown is picked up.
    var remainingTime = (float)(targetBuilding.State.Construction.EndTime - NanoTime.CurrentTime);

    while (remainingTime > 0) {
      // The countdown (when in progress)
      dial.fillAmount = 1 - remainingTime / duration;
      speedupRemainingTime.text = NanoTime.TimeToString(Mathf.CeilToInt(remainingTime), true);
      speedupButtonGemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime).ToString();

      // Recompute the remaining time
      remainingTime = (float)(targetBuilding.State.Construction.EndTime - NanoTime.CurrentTime);

      // Wait for the next frame
      yield return null;
    }

    completedIcon.gameObject.SetActive(true);
    progressIcon.gameObject.SetActive(false);
    SetEndedIfNecessary();
  }

  protected void SetEndedIfNecessary() {
    // Only a Started construction moves to Ended and raises the event, so a repeated call does not
    // raise it twice. The building notification and Close run on every call.
    if (targetBuilding.State.Construction.Phase == ConstructionState.ConstructionPhase.Started) {
      targetBuilding.State.Construction.Phase = ConstructionState.ConstructionPhase.Ended;

      // A placement construction raises ConstructionEnded and any other construction raises
      // UpgradeEnded. Both carry the object type, profile id and object id.
      EventData eventData = EventData.Create(targetBuilding.State.Construction is PlacementConstructionState
                                             ? GameEvent.ConstructionEnded
                                             : GameEvent.UpgradeEnded)
        .Add("objectType", targetBuilding.Profile.Type)
        .Add("profileId", targetBuilding.Profile.ProfileId)
        .Add("objectId", targetBuilding.State.ObjectId);

      EventManager.Instance.CallEvent(eventData);
    }

    targetBuilding.ConstructionHasEnded();

    pin.gameObject.SetActive(false);
    back.gameObject.SetActive(false);
    Close();
  }

  public void OnEntryAnimationEnded() {
    // Turns off the Animator after the entry animation and sets the pin to full scale, so later
    // scale tweens start from 1.
    GetComponent<Animator>().enabled = false;
    pin.transform.localScale = new Vector3(1, 1, 1);
  }

//-----------------------------------------------------------------------------
// Button Handlers
//-----------------------------------------------------------------------------
  public void OnConstructionPinClicked() {
    // Clears any tooltip first. The panel opens only while the construction is still in its
    // Started phase.
    MenuManager.Instance.BillboardManager.ClearTooltip();
    if (targetBuilding.State.Construction.Phase == ConstructionState.ConstructionPhase.Started) {
      OnDuringConstructionClicked();
    }
  }

  public void OnDuringConstructionClicked() {
    // Same flip as the background-tap handler in reverse: pin squashes out, back and the speed-up
    // button grow in, and back becomes tappable at the end.
    pin.interactable = false;

    speedupButton.transform.localScale = Vector3.zero;
    back.transform.localScale = new Vector3(0, back.transform.localScale.y, back.transform.localScale.z);
    speedupButton.gameObject.SetActive(true);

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
        speedupButton.transform
            .DOScale(new Vector3(1.666666f/2, 1.66666f/2, 1), 0.2f)
            .SetEase(Ease.OutBack)
      )
      .OnComplete(() => {
        back.interactable = true;
      });

    // Flips back automatically after four seconds.
    Invoke("OnSpeedupBackgroundClicked", 4);
  }

  public void OnSpeedupBackgroundClicked() {
    back.interactable = false;
    pin.transform.localScale = new Vector3(0, 1, 1);
    DOTween.Sequence()
      .Append(
        back.transform
          .DOScaleX(-0.2f, 0.3f)
          .SetEase(Ease.InBack)
      )
      .AppendCallback(() => {
        speedupButton.gameObject.SetActive(false);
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

    // Cancels the pending automatic flip, so a manual tap does not cause a second flip.
    CancelInvoke("OnSpeedupBackgroundClicked");
  }

  public void OnSpeedupButtonClicked() {
    // The callback handed to the state manager disables the speed-up button.
    StateManager.Instance.SpeedupBuildingConstruction(targetBuilding, () => {
      speedupButton.interactable = false;  
    });
  }

  public override void SetVisible(bool isVisible) {
    // Shown only when visibility is requested and this billboard is prioritized.
    indirection.SetActive(isVisible && IsPrioritized);
  }

  public override void RefreshOffset() {
    Offset = targetBuilding.GetTopPosition();
  }

  public override void Close() {
    // Cancels the scheduled flip back before closing.
    CancelInvoke("OnSpeedupBackgroundClicked");
    base.Close();
  }
}
