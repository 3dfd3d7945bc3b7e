/*
 * Confirmation popup that shows the localized shuffle text. When skip is pressed, it runs the
 * callback passed to Create and then closes.
 */
using System;
using UnityEngine.UI;


public class ShuffleConfirmationPopup : BaseMenu
{
  [UnityEngine.SerializeField]
  private Text description = null;

  private Action OnSuccess;
  private Action OnFailure;


  public static ShuffleConfirmationPopup Create( Action onSuccess = null )
  {
    ShuffleConfirmationPopup popup = Load<ShuffleConfirmationPopup>();
    popup.OnSuccess = onSuccess;

    return popup;
  }

  protected override void Initialize()
  {
    base.Initialize();

    this.description.text = GameController.Instance.Strings.Get( "Popup.ShuffleConfirmation" );
  }


  public void Button_Skip()
  {
    // The callback is optional; when none is given, skip only closes the popup.
    if (this.OnSuccess != null)
      this.OnSuccess();
    
    this.ExitMenu();
  }
}
