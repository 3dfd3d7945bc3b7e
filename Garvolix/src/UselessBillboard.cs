/*
 * Pin with a hopping character icon above a level object. A tap on the pin, or on the building
 * through TryStealBuildingTap, raises UselessPinTapped and closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UselessBillboard : BillboardBaseMenu {
  [SerializeField] private Animator pinAnimator;
  [SerializeField] private Image characterImage;

  private LevelObjectController target;

  public override int ZOffset {
    get { return -10; }
  }

  public static UselessBillboard Create(LevelObjectController levelObject, int character) {
    var billboard = Load<UselessBillboard>();
    billboard.target = levelObject;
    billboard.TrackedObject = levelObject.gameObject;
    billboard.Offset = levelObject.GetTopPosition();
    billboard.characterImage.sprite = IconUtility.Character(character);
    return billboard;
  }

  private void OnEnable() {
    pinAnimator.SetBool("Hop", true);
  }

  public void Button_Tapped() {
    var data = EventData.Create(GameEvent.UselessPinTapped);
    EventManager.Instance.CallEvent(data);
    Close();
  }

  public override bool TryStealBuildingTap() {
    Button_Tapped();
    // Returning true reports that this pin took the building tap.
    return true;
  }

  public override void Close() {
    // An initialized animator gets Opened set to false instead of an immediate destroy; without
    // one the billboard destroys itself at once.
    if (pinAnimator.isInitialized) {
      pinAnimator.SetBool("Opened", false);
    } else {
      DestroySelf();
    }
  }

  public override void RefreshOffset() {
    Offset = target.GetTopPosition();
  }
}
