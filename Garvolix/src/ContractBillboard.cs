/*
 * Pin above a business building that follows its sequential contract list. Create subscribes to
 * ContractListChanged and DestroySelf unsubscribes. Each change, collect or speed-up calls
 * Refresh, which shows a countdown dial while a contract is active and a separate RewardBillboard
 * while leftovers remain. When neither holds, it closes back to the building's idle billboard.
 * Tapping the pin flips to a speed-up view with timer and cost, which flips back on a tap or after
 * four seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using NanoUtils;

public class ContractBillboard : BillboardBaseMenu {
  private BusinessBuildingController targetBuilding;
  private SequentialContractList contractList;
  private RewardBillboard rewardBillboard;

  [Header("Countdown")] [SerializeField] private Button pin;
  [SerializeField] private Image dial;
  [SerializeField] private Image progressIcon;

  [Header("Speed up")] [SerializeField] private Button back;
  [SerializeField] private Text timerLabel;
  [SerializeField] private Text gemsLabel;
  [SerializeField] private Button speedUpButton;
  [SerializeField] private Image gemsImage;

  [Header("Hacks")] [SerializeField] private new GameObject indirection;

  /// <summary>
  /// Drawing order through ZOffset: Refresh sets -5 while the dial shows and int.MaxValue
  /// otherwise.
  /// </summary>
  private int priority = -5;

  public override int ZOffset {
    get { return priority; }
  }

  public static ContractBillboard Create(BusinessBuildingController trackedBuilding) {
    var billboard = Load<ContractBillboard>();

    billboard.TrackedObject = trackedBuilding.gameObject;
    billboard.targetBuilding = trackedBuilding;
    billboard.Offset = trackedBuilding.GetTopPosition();
    // The cast throws unless the building's contracts are a SequentialContractList.
    billboard.contractList = (SequentialContractList)trackedBuilding.Contracts;
    billboard.contractList.ContractListChanged += billboard.OnContractChanged;
    return billboard;
  }

  private void Start() {
    Refresh();
  }

  private void Refresh() {
    var dialIsVisible = RefreshDial();
    priority = dialIsVisible ? -5 : int.MaxValue;

    // RefreshReward always runs, so leftovers get their reward billboard even while the dial
    // shows.
    var rewardIsVisible = RefreshReward() || dialIsVisible;

    // With no active contract and no leftovers this billboard closes and the building picks its
    // idle billboard; otherwise the building re-evaluates which billboards show.
    if (!rewardIsVisible) {
      CloseAndDisplayIdle();
    } else {
      targetBuilding.RefreshBillboardVisibility();
    }
  }

  private bool RefreshDial() {
    // Cancelling first keeps repeated refreshes from stacking countdown repeats; pin and back are
    // reset to the plain pin view.
    CancelInvoke("DisplayCountdown");

    var isActive = contractList.Active != null;
    pin.gameObject.SetActive(isActive);
    pin.interactable = true;
    pin.transform.localScale = Vector3.one;
    back.gameObject.SetActive(false);

    if (isActive) {
      progressIcon.sprite = IconUtility.Collectible(contractList.Active.Profile.Reward.GetFirstCollectible());
      StartCoroutine(RunDialAnimation());
      // The countdown repeats every 0.2 s starting now, while the dial coroutine updates every
      // frame.
      InvokeRepeating("DisplayCountdown", 0f, 0.2f);
    }

    return isActive;
  }

  private bool RefreshReward() {
    var rewardIsVisible = !contractList.Leftovers.IsEmpty();

    if (rewardIsVisible) {
      DisplayRewards();
    } else if (rewardBillboard != null) {
      rewardBillboard.Close();
      rewardBillboard = null;
    }

    return rewardIsVisible;
  }

  private void DisplayRewards() {
    // An existing reward billboard is refreshed in place; otherwise a new one gets
    // OnCollectClicked as its collect action and is registered with the billboard manager.
    if (rewardBillboard != null) {
      rewardBillboard.RefreshWithResourceDictionary(targetBuilding.Contracts.Leftovers);
    } else {
      rewardBillboard = RewardBillboard.Create(targetBuilding, targetBuilding.Contracts.Leftovers, OnCollectClicked);
      MenuManager.Instance.BillboardManager.AddBillboardMenu(rewardBillboard);
    }
  }

  private void DisplayCountdown() {
    float timeLeft = contractList.Active.EndTime - NanoTime.CurrentTime;

    // Once time runs out, the repeat stops and EndContract shows the rewards; the dial coroutine
    // ends on its own loop test.
    if (timeLeft <= 0) {
      CancelInvoke("DisplayCountdown");
      EndContract();
      return;
    }

    timerLabel.text = NanoTime.TimeToString((int) timeLeft, true);

    var freeSpeedups = GameState.Instance.PlayerState.GetSpeedupsOfType(SpeedupType.Contract);
    // Free contract speed-ups replace the gem price with Free and hide the gem icon.
    if (freeSpeedups > 0) {
      gemsLabel.text = "Free";
      gemsImage.gameObject.SetActive(false);
    } else {
      gemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(timeLeft).ToString();
      gemsImage.gameObject.SetActive(true);
    }
  }

  private System.Collections.IEnumerator RunDialAnimation() {
    while (contractList.Active != null && NanoTime.CurrentTime < contractList.Active.EndTime) {
      // With ScaledDuration 100 and 25 seconds left, the dial fills 1 - 25/100 = 0.75.
      dial.fillAmount = (float)(1d - (contractList.Active.EndTime - NanoTime.CurrentTime) / contractList.Active.ScaledDuration);
      yield return null;
    }
  }

  private void EndContract() {
    dial.DOKill(false);
    DisplayRewards();
  }

  public void OnCollectClicked() {
    ResourceDictionary reward;

    // The two lambdas show insufficient-storage or tourist-limit warnings raised by the reward
    // billboard's height; Refresh runs only when collection succeeds.
    if (StateManager.Instance.CollectContractReward(targetBuilding.State, out reward, null,
        () => {
          var hudMenu = MenuManager.Instance.HudMenu as HudMainMenu;
          if (hudMenu != null) {
            hudMenu.AnimateInsufficientStorage(rewardBillboard.transform, Vector3.up * rewardBillboard.RectTransform.rect.height);
          }
        }, () => {
          HudMainMenu hudMenu = MenuManager.Instance.HudMenu as HudMainMenu;
          if (hudMenu != null) {
            hudMenu.AnimateInsufficientTouristLimit(rewardBillboard.transform, Vector3.up * rewardBillboard.RectTransform.rect.height);
          }
        })) {
      // The reward flies from the reward layout's cell positions; an empty reward or a missing
      // billboard skips it.
      if (!reward.IsEmpty() && rewardBillboard != null) {
        var animation = AnimationData.Create(reward, rewardBillboard.ResourceLayout.GetViewportPositions());
        animation.Play();
      }

      Refresh();
    }
  }

  protected void OnContractChanged() {
    Refresh();
  }

  public void OnContractPinClicked() {
    MenuManager.Instance.BillboardManager.ClearTooltip();

    if (contractList.Active != null) {
      OnDuringContractClicked();
    }
  }

  public void OnSpeedupButtonClicked() {
    // The sped-up contract is collected at once (ContractManager); its reward flies from the speed-up button.
    StateManager.Instance.SpeedupContract(targetBuilding.State, 0, () => {
      // When a ContractSlotCollected event carries its resources, the reward animation starts from
      // the speed-up button.
      EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.ContractSlotCollected, data => DisplayRewardAnimationOnSpeedup(data.Get<ResourceDictionary>("resources"))), true);
      Refresh();
    }, null);
  }

  private void DisplayRewardAnimationOnSpeedup(ResourceDictionary reward) {
    AnimationData.Create(reward, ((Vector3)GameController.Instance.UICamera.WorldToViewportPoint(speedUpButton.transform.position)).SetZ(0)).Play();
  }

  public void CloseAndDisplayIdle() {
    Close();

    if (targetBuilding != null) {
      targetBuilding.RefreshBillboard();
    }
  }

  public override void DestroySelf(){
    contractList.ContractListChanged -= OnContractChanged;
    base.DestroySelf();
  }

  public override void SetVisible(bool isVisible) {
    indirection.SetActive(isVisible && IsPrioritized);
  }

  public override void Close(){
    // Cancels the timed flip back so it cannot run after close.
    CancelInvoke("OnSpeedupBackgroundClicked");
    base.Close();
  }

  protected void OnDuringContractClicked() {
    // The pin squeezes out and back plus the speed-up button grow in; back unlocks when the
    // sequence completes, and the view flips back after four seconds unless tapped first.
    pin.interactable = false;

    speedUpButton.transform.localScale = Vector3.zero;
    back.transform.localScale = new Vector3(0f, back.transform.localScale.y, back.transform.localScale.z);

    timerLabel.gameObject.SetActive(true);
    speedUpButton.gameObject.SetActive(true);


    var sequence = DOTween.Sequence()
      .Append(pin.transform.DOScaleX(-0.2f, 0.3f).SetEase(Ease.InBack)).AppendCallback(() => {
        pin.gameObject.SetActive(false);
        back.gameObject.SetActive(true);
      }).Append(back.transform.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack));

    sequence.Join(
      speedUpButton.transform.DOScale(new Vector3(0.833333f, 0.83333f, 1), 0.2f).SetEase(Ease.OutBack))
     .OnComplete(() => {
       back.interactable = true;
     });

    Invoke("OnSpeedupBackgroundClicked", 4);
  }

  public void OnSpeedupBackgroundClicked(){
    back.interactable = false;

    // Pin X scale 0 lets it grow back once the callback reactivates it; cancelling the pending
    // call stops a second timed flip.
    pin.transform.localScale = new Vector3(0f, 1f, 1f);

    var sequence = DOTween.Sequence()
      .Append(back.transform.DOScaleX(-0.2f, 0.3f).SetEase(Ease.InBack)).AppendCallback(() => {
        speedUpButton.gameObject.SetActive(false);
        timerLabel.gameObject.SetActive(false);
        back.gameObject.SetActive(false);
        pin.gameObject.SetActive(true);
      }).Append(pin.transform.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack)).OnComplete(() => {
        pin.interactable = true;
      });

    CancelInvoke("OnSpeedupBackgroundClicked");
  }

  public override void RefreshOffset() {
    Offset = targetBuilding.GetTopPosition();
  }
}
