/*
 * Shows a floating pin above a celebrity's building or plot that follows that celebrity's ongoing
 * airport order. Order events are filtered by profile id. Each one either closes the billboard or
 * calls Refresh, which picks between the delivery view (star, checkmark, two progress bars) and
 * the waiting view. In the waiting view the Tick coroutine updates the speed-up fill, gem cost and
 * timer every half second. Tapping the pin while the order waits flips to the speed-up controls
 * with a DOTween sequence, and the flip back comes from a tap or from a four-second Invoke that
 * Close cancels.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using NanoUtils;

public class CelebrityOrderBillboard : BillboardBaseMenu, IEventListener {
  [SerializeField] private Image starImage, checkmarkImage;
  [SerializeField] private Image progressStage, progressOrder;
  [SerializeField] private Image speedupImage;

  [SerializeField] private GameObject deliveryNode;
  [SerializeField] private CanvasGroup waitNode;
  [SerializeField] private GameObject speedupNode;

  [Header("Speedup Node Items")]
  [SerializeField] private Button back;
  [SerializeField] private Button speedUpButton;
  [SerializeField] private Text speedupButtonGemsLabel;
  [SerializeField] private Text timerLabel;

  [Header("Hacks")]
  [SerializeField] private new GameObject indirection;

  private CelebrityState celebrity;
  /// <summary>
  /// Top position captured once at creation; RefreshOffset reapplies this stored value rather than
  /// asking the building again.
  /// </summary>
  private Vector3 offset;

  /// <summary>
  /// Handle of the running Tick coroutine, kept so StopTicker stops exactly that one; null when
  /// none runs.
  /// </summary>
  private System.Collections.IEnumerator ticker;


  public static CelebrityOrderBillboard CreateWithBuilding(CelebrityBuildingController building){
    var billboard = Load<CelebrityOrderBillboard>();
    billboard.celebrity = building.Celebrity;
    billboard.TrackedObject = building.gameObject;
    billboard.offset = building.GetTopPosition();
    // Pushes the stored offset into Offset right away, so the billboard starts at the right
    // height.
    billboard.RefreshOffset();

    return billboard;
  }

  public static CelebrityOrderBillboard CreateWithPlot(CelebrityPlotController plot){
    var billboard = Load<CelebrityOrderBillboard>();
    billboard.celebrity = plot.Celebrity;
    billboard.TrackedObject = plot.gameObject;
    billboard.offset = plot.GetTopPosition();
    billboard.RefreshOffset();

    return billboard;
  }

  private void Start(){
    // Registers the handlers from GetSubscriptions; OnDestroy removes them so events stop reaching
    // a destroyed billboard.
    EventManager.Instance.Subscribe(this);
    Refresh();
  }

  private void OnDestroy(){
    EventManager.Instance.Unsubscribe(this);
  }

  private void OnOrderChanged(EventData data){
    // A missing profileId key reads as -1, so such an event is ignored unless a profile has that
    // id.
    int id = data.Get<int>("profileId", -1);

    if(id != celebrity.Profile.ProfileId){
      return;
    }

    // A null OngoingOrder closes the billboard here, before Refresh would read it.
    if(celebrity.OngoingOrder == null){
      Close();
    } else {
      Refresh();
    }
  }

  private void Refresh(){
    // IsWaiting picks the view: waiting shows the wait and speed-up nodes and starts the ticker;
    // otherwise the delivery node shows and the ticker stops.
    bool inDelivery = celebrity.OngoingOrder.IsWaiting;

    deliveryNode.SetActive(!inDelivery);
    waitNode.gameObject.SetActive(inDelivery);
    speedupNode.SetActive(inDelivery);

    if(inDelivery){
      StartTicker();
    } else {
      starImage.gameObject.SetActive(celebrity.OngoingOrder.IsInProgress);
      checkmarkImage.gameObject.SetActive(celebrity.OngoingOrder.IsReadyToCollect);

      // With OrderIndex 2 and GetProgress 0.5, the order bar fills (0.5 + 2) / 4 = 0.625 and the
      // stage bar 2 / 4 = 0.5, so the order bar runs ahead by the current progress.
      progressOrder.fillAmount = (celebrity.OngoingOrder.GetProgress() + celebrity.OngoingOrder.OrderIndex) / 4f;
      progressStage.fillAmount = celebrity.OngoingOrder.OrderIndex / 4f;

      StopTicker();
    }
  }

  public override void RefreshOffset() {
    Offset = offset;
  }

  private void ShowAirportMenuForCelebrity(){
    MenuManager.Instance.ShowMenu(AirportMenu.CreateWithCelebrity(celebrity), MenuManager.MenuDisplayMode.Instant);
  }

  public System.Collections.Generic.List<EventSubscription> GetSubscriptions() {
    return new System.Collections.Generic.List<EventSubscription>{
      EventSubscription.Create(GameEvent.AirportOrderCollectiblesAdded, OnOrderChanged),
      EventSubscription.Create(GameEvent.AirportOrderPacked, OnOrderChanged),
      EventSubscription.Create(GameEvent.AirportOrderSpedUp, OnOrderChanged),
      EventSubscription.Create(GameEvent.AirportOrderCompleted, OnOrderChanged),
    };
  }

  public override void SetVisible(bool isVisible) {
    // Shows the indirection object only when both isVisible and IsPrioritized are true.
    indirection.SetActive(isVisible && IsPrioritized);
  }

  private void StartTicker(){
    // Stopping first keeps at most one Tick running when Refresh is called again during the wait.
    StopTicker();

    ticker = Tick();
    StartCoroutine(ticker);
  }

  private void StopTicker(){
    if(ticker != null){
      StopCoroutine(ticker);
      ticker = null;
    }
  }

  private System.Collections.IEnumerator Tick(){
    while(true) {
      // With a Duration of 600 and 150 seconds left, the fill is 1 - 150/600 = 0.75 and the gem
      // cost is looked up for 150 seconds.
      float remainingTime = (float)(celebrity.OngoingOrder.OrderEndTime - NanoTime.CurrentTime);
      speedupImage.fillAmount = 1f - remainingTime/celebrity.OngoingOrder.Profile.Duration;

      speedupButtonGemsLabel.text = (Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime)).ToString();
      timerLabel.text = NanoTime.TimeToString((int)remainingTime, true);

      yield return new WaitForSeconds(0.5f);

      // The check runs after the half-second wait, so the pass that saw zero or less stays on
      // screen for that wait before the loop exits and Refresh redraws.
      if(remainingTime <= 0f){
        break;
      }
    }

    Refresh();
  }

  public void OnPinClicked() {
    // Delivery and Reward move the camera to the first airport building and open its menu when the
    // one-second move ends; with no airport nothing happens. Wait flips to speed-up; other phases
    // are ignored.
    switch(celebrity.OngoingOrder.CurrentPhase()){
      case AirportOrderData.Phase.Delivery:
      case AirportOrderData.Phase.Reward:
        AirportBuildingController building = LevelController.Instance.Grid.GetFirstLevelObjectWithType<AirportBuildingController>();

        if(building != null){
          CamCinematicController.Instance.MoveTo(building.MeshInfo.transform.position, 1f, ShowAirportMenuForCelebrity);
        }

        break;
      case AirportOrderData.Phase.Wait:
        FlipToSpeedup();
        break;
    }
  }

  public void OnSpeedupButtonTapped() {
    // The flip back starts before the speed-up request, so the controls animate away whatever the
    // request does.
    FlipFromSpeedup();

    StateManager.Instance.AirportOrderSpeedup(celebrity);
  }

  public void OnSpeedupBackgroundTapped() {
    FlipFromSpeedup();
  }


  protected void FlipToSpeedup(){
    // Locked during the flip so another tap cannot start a second sequence.
    waitNode.interactable = false;

    speedUpButton.transform.localScale = Vector3.zero;
    back.transform.localScale = back.transform.localScale.SetX(0);

    timerLabel.gameObject.SetActive(true);
    speedUpButton.gameObject.SetActive(true);


    // The wait node squeezes past zero on X, the callback swaps it for back, and back grows to
    // full width; Join runs the speed-up button's scale-in alongside that last tween, then back
    // unlocks.
    var sequence = DOTween.Sequence()
      .Append(waitNode.transform.DOScaleX(-0.2f, 0.3f).SetEase(Ease.InBack)).AppendCallback(FlipToSpeedupEnableSpeedup)
      .Append(back.transform.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack));

    sequence.Join(
      speedUpButton.transform.DOScale(new Vector3(0.833333f, 0.83333f, 1), 0.2f).SetEase(Ease.OutBack))
     .OnComplete(FlipToSpeedupComplete);

    // Flips back after four seconds unless FlipFromSpeedup runs first and cancels this.
    Invoke("FlipFromSpeedup", 4f);
  }

  protected void FlipFromSpeedup(){
    back.interactable = false;

    // X scale 0 lets the wait node grow from nothing once the callback reactivates it.
    waitNode.transform.localScale = new Vector3(0f, 1f, 1f);

    var sequence = DOTween.Sequence()
      .Append(back.transform.DOScaleX(-0.2f, 0.3f).SetEase(Ease.InBack)).AppendCallback(FlipFromSpeedupDisableSpeedup)
      .Append(waitNode.transform.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack)).OnComplete(FlipFromSpeedupComplete);

    // Cancelling here covers both the tap and the timed path, so a pending timed flip cannot run
    // again.
    CancelInvoke("FlipFromSpeedup");
  }

  private void FlipToSpeedupEnableSpeedup(){
    waitNode.gameObject.SetActive(false);
    back.gameObject.SetActive(true);
  }

  private void FlipToSpeedupComplete(){
    back.interactable = true;
  }

  private void FlipFromSpeedupDisableSpeedup(){
    speedUpButton.gameObject.SetActive(false);
    timerLabel.gameObject.SetActive(false);
    back.gameObject.SetActive(false);

    // The wait node returns only while the order still waits; otherwise the node choice made by
    // Refresh stands.
    if(celebrity.OngoingOrder.IsWaiting){
      waitNode.gameObject.SetActive(true);
    }
  }

  private void FlipFromSpeedupComplete(){
    waitNode.interactable = true;
  }

  public override void Close() {
    // Cancels the timed flip so it cannot fire on a closed billboard.
    CancelInvoke("FlipFromSpeedup");
    base.Close();
  }
}
