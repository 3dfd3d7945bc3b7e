/*
 * Shows contract progress above a material shop building and manages a separate reward billboard
 * for the contract list's leftovers. Create binds the building and its ContractList and subscribes
 * to ContractListChanged; DestroySelf removes that subscription. Refresh drives everything.
 * RefreshDial shows the pin, runs the dial and starts a repeating countdown while a contract is
 * active. RefreshReward opens, updates or closes the reward billboard. When neither is needed, the
 * billboard closes and asks the building to refresh its billboard. The pin flips to a speed-up
 * panel the same way as on the other billboards.
 */
using System.Collections;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public  class WarehouseContractBillboard : BillboardBaseMenu {

  private MaterialShopBuildingController targetBuilding;
  private ContractList contractList;

  [Header("Countdown")] [SerializeField] private Button pin;
  [SerializeField] private Image dial;
  [SerializeField] private Image progressIcon;

  [Header("Speed up")]
  [SerializeField] private Button back;
  [SerializeField] private Text timerLabel;
  [SerializeField] private Text gemsLabel;
  [SerializeField] private Button speedUpButton;
  [SerializeField] private Image gemsImage;
  
  [Header("Hacks")]
  [SerializeField]
  private GameObject indirection;

  override public int ZOffset {
    // Follows the priority field that Refresh sets.
    get { return priority; }
  }

  private RewardBillboard rewardBillboard;
  /// <summary>
  /// -5 while a contract is active, int.MaxValue when none is.
  /// </summary>
  private int priority = -5;

//-----------------------------------------------------------------------------
// Public Methods
//-----------------------------------------------------------------------------
  public static WarehouseContractBillboard Create(MaterialShopBuildingController trackedBuilding) {
    WarehouseContractBillboard menu = BillboardBaseMenu.Load<WarehouseContractBillboard>();
    menu.TrackedObject = trackedBuilding.gameObject;
    menu.targetBuilding = trackedBuilding;
    menu.Offset = trackedBuilding.GetTopPosition();
    menu.contractList = trackedBuilding.Contracts;
    menu.contractList.ContractListChanged += menu.OnContractChanged;

    return menu;
  }

  private void Start() {
    Refresh();
  }

  private void Refresh() {
    bool active = RefreshDial();
    priority = active ? -5 : int.MaxValue;
    // RefreshReward is called before the || so it always runs; with active on the left, a true
    // dial result would skip the reward update.
    active = RefreshReward() || active;
    if (!active) {
      CloseAndDisplayIdle();
    } else {
      // Still needed, so the building re-evaluates this billboard's visibility.
      targetBuilding.RefreshBillboardVisibility();
    }
  }
  
  private bool RefreshDial() {
    // Stops the previous repeating countdown so refreshes do not stack it.
    CancelInvoke("DisplayCountdown");
    // Display if there is an active contract.
    bool active = contractList.Active != null;
    pin.gameObject.SetActive(active);
    // Resets the pin to an interactable, full-size state and hides the speed-up panel.
    pin.interactable = true;
    pin.transform.localScale = Vector3.one;
    back.gameObject.SetActive(false);
    if(active) {
      // The pin icon is the first collectible of the active contract's reward.
      progressIcon.sprite = IconUtility.Collectible(contractList.Active.Profile.Reward.GetFirstCollectible());
      StartCoroutine(RunDialAnimation());
      // A zero delay with a 0.2 s period updates the labels immediately and then five times a
      // second.
      InvokeRepeating("DisplayCountdown", 0, 0.2f);
    }
    return active;
  }

  private bool RefreshReward() {
    // Display if there is a reward notification.
    bool active = !contractList.Leftovers.IsEmpty();
    if (active) {
      DisplayRewards();
    } else if (rewardBillboard != null) {
      rewardBillboard.Close();
      rewardBillboard = null;
    }
    return active;
  }
  
  private void DisplayRewards() {
    // An existing reward billboard is refreshed in place. Otherwise a new one is created and
    // registered with the billboard manager.
    if (rewardBillboard != null) {
      rewardBillboard.RefreshWithResourceDictionary(contractList.Leftovers);
    } else {
      rewardBillboard = RewardBillboard.Create(targetBuilding, contractList.Leftovers, OnCollectClicked);
      MenuManager.Instance.BillboardManager.AddBillboardMenu(rewardBillboard);
    }
  }

  private void DisplayCountdown() {
    float remainingTime = contractList.Active.EndTime - NanoTime.CurrentTime;
    // Once the contract's time is up, the repeating call stops and the rewards are shown.
    if (remainingTime <= 0) {
      CancelInvoke("DisplayCountdown");
      EndContract();
      return;
    }
    // The cast truncates, so 4.9 s shows as 4.
    timerLabel.text = NanoTime.TimeToString((int)remainingTime, true);

    // While the player holds contract speedups, the label reads "Free" and the gem icon is hidden.
    if (GameState.Instance.PlayerState.GetSpeedupsOfType(SpeedupType.Contract) > 0) {
      gemsLabel.text = "Free";
      gemsImage.gameObject.SetActive(false);
    } else {
      gemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime).ToString();
      gemsImage.gameObject.SetActive(true);
    }
  }

  private IEnumerator RunDialAnimation() {
    // Runs until no contract is active or its EndTime passes. Example: a ScaledDuration of 100
    // with 25 left gives a fill of 0.75.
    while (contractList.Active != null && NanoTime.CurrentTime < contractList.Active.EndTime) {
      dial.fillAmount = (float) (1.0 - (contractList.Active.EndTime - NanoTime.CurrentTime)/contractList.Active.ScaledDuration);
      yield return null;
    }
  }

  private void EndContract() {
    // Kills any tweens on the dial before showing the rewards.
    dial.DOKill();
    DisplayRewards();
  }

//-----------------------------------------------------------------------------
// Button Handlers
//-----------------------------------------------------------------------------
  public void OnCollectClicked() {
  }

  protected void OnContractChanged() {
    Refresh();
  }

  public void OnContractPinClicked() {
    // Clears any tooltip; the panel opens only while a contract is active.
    MenuManager.Instance.BillboardManager.ClearTooltip();
    if (contractList.Active != null) {
      OnDuringContractClicked();
    }
  }

  public void OnSpeedupButtonClicked() {
  }
  
  private void DisplayRewardAnimationOnSpeedup(ResourceDictionary reward) {
    AnimationData.Create(reward, GameController.Instance.UICamera.WorldToViewportPoint(speedUpButton.transform.position).SetZ(0)).Play();
  }

  public void CloseAndDisplayIdle() {
    // Closes first, then asks the building, if still set, to refresh its billboard.
    Close();
    if (targetBuilding != null) {
      targetBuilding.RefreshBillboard();
    }
  }

  public override void DestroySelf() {
    // Removes the list subscription so later contract changes no longer call into this billboard.
    contractList.ContractListChanged -= OnContractChanged;
    base.DestroySelf();
  }

  public override void SetVisible(bool isVisible) {
    // Shown only when visibility is requested and this billboard is prioritized.
    indirection.SetActive(isVisible && IsPrioritized);
  }

  public override void Close() {
    // Cancels the scheduled flip back before closing.
    CancelInvoke("OnSpeedupBackgroundClicked");
    base.Close();
  }

#region Helpers
  
  protected void OnDuringContractClicked() {
    // Squashes the pin out, swaps in back, then grows back and the speed-up button together. Back
    // becomes tappable when the sequence ends.
    pin.interactable = false;
    speedUpButton.transform.localScale = Vector3.zero;
    back.transform.localScale = new Vector3(0, back.transform.localScale.y, back.transform.localScale.z);

    timerLabel.gameObject.SetActive(true);
    speedUpButton.gameObject.SetActive(true);
    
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

    // Flips back automatically after four seconds.
    Invoke("OnSpeedupBackgroundClicked", 4);
  }

  public void OnSpeedupBackgroundClicked() {
    back.interactable = false;
    // Reverse flip: hides the panel and timer in the swap callback, then grows the pin back from X
    // 0.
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

    // Cancels the pending automatic flip, so a manual tap does not flip twice.
    CancelInvoke("OnSpeedupBackgroundClicked");
  }
#endregion     

  public override void RefreshOffset() {
    Offset = targetBuilding.GetTopPosition();
  }
}
