/*
 * Popup that shows the resident and tourist tax cash owed since each tax was last collected, and
 * collects it on tap.
 */
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;

public class CollectTaxesPopup : BaseMenu {
  [SerializeField] private Image icon;
  [SerializeField] private Text amount;

  public static CollectTaxesPopup Create() {
    var menu = BaseMenu.Load<CollectTaxesPopup>();
    menu.Init();
    return menu;
  }

  private void Init(){
    long now = NanoTime.CurrentTime;

    // Sums only the Cash of both tax dictionaries, each measured from its own last collection time
    // to the same now.
    int sum = TransactionManager.Instance.GetResidentTax(GameState.Instance.CityState.GetLastTimeResidentsTaxCollected(), now).Cash
      + TransactionManager.Instance.GetTotalTouristTax(GameState.Instance.CityState.GetLastTimeTouristTaxCollected(), now).Cash;

    amount.text = "+" + NanoText.ToThousandsString(sum);
  }

  public void Button_Collect() {
    // Taxes are recomputed at tap time, so the animated amount can be larger than the amount shown
    // when the popup opened.
    long now = NanoTime.CurrentTime;

    CityState state = GameState.Instance.CityState;

    ResourceDictionary resources = TransactionManager.Instance.GetResidentTax(state.GetLastTimeResidentsTaxCollected(), now);
    resources.Add(TransactionManager.Instance.GetTotalTouristTax(state.GetLastTimeTouristTaxCollected(), now));

    // Each tax is collected only when its state allows, while the animation plays the combined
    // resources computed above.
    if(state.IsResidentsTaxCollectable){
      StateManager.Instance.CollectResidentsTax();
    }

    if(state.IsTouristTaxCollectable){
      StateManager.Instance.CollectTouristTax();
    }

    // The animation starts from the icon's viewport point with z set to 0.
    var animation = AnimationData.Create(resources, ((Vector3)GameController.Instance.UICamera.WorldToViewportPoint(icon.transform.position)).SetZ(0));
    animation.Play();

    ExitMenu();
  }
}
