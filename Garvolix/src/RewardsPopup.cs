/*
 * Shows a popup for a gem reward that is identified by a transaction id and an amount. Create
 * stores both values, and Initialize shows the amount as "+N". The claim and exit buttons both
 * consume the reward, play the gem animation and then close the popup.
 */
using NanoUtils;
using UnityEngine.UI;


public class RewardsPopup : BaseMenu
{
  [UnityEngine.SerializeField]
  private Image gemImage;

  [UnityEngine.SerializeField]
  private Text amountLabel;

  private string transactionId;
  private int amount;


  public static RewardsPopup Create( string transactionId, int amount )
  {
    RewardsPopup popup = Load<RewardsPopup>();
    popup.transactionId = transactionId;
    popup.amount = amount;
    return popup;
  }

  protected override void Initialize()
  {
    this.amountLabel.text = "+" + this.amount.ToString();
  }

  private void ClaimReward()
  {
    StateManager.Instance.FyberGemsRewardConsume( this.transactionId, this.amount );

    ResourceDictionary rewardResources = ResourceDictionary.Create( gems: this.amount );
    // The gem image's world position is projected through the UI camera into viewport space, and z
    // is dropped, to give the 2D point where the reward animation starts.
    AnimationData rewardAnimation = AnimationData.Create( rewardResources, (UnityEngine.Vector2)GameController.Instance.UICamera.WorldToViewportPoint( this.gemImage.transform.position ).SetZ( 0f ) );
    rewardAnimation.Play();
  }

  public void OnClaimClicked()
  {
    ClaimReward();
    ExitMenu();
  }

  /// <summary>
  /// Exiting claims the reward just as the claim button does.
  /// </summary>
  public void OnExitClicked()
  {
    ClaimReward();
    ExitMenu();
  }
}
