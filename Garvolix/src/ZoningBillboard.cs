/*
 * Shows a "+N" bonus-citizens label above a level object. Create binds the object and picks a
 * light or dark background, dark by default. SetBonus writes the number using ToThousandsString.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoningBillboard : BillboardBaseMenu  {
  [SerializeField] 
  private Text label;
    
  [SerializeField] 
  private Image lightBackground;
  
  [SerializeField] 
  private Image darkBackground;

  private LevelObjectController target;

//-----------------------------------------------------------------------------
// Public Methods
//-----------------------------------------------------------------------------
  public static ZoningBillboard Create(LevelObjectController levelObject, bool lightBackground = false) {
    var menu = BillboardBaseMenu.Load<ZoningBillboard>();
    menu.target = levelObject;
    menu.TrackedObject = levelObject.gameObject;
    menu.Offset = levelObject.GetTopPosition();
    
    // Exactly one of the two backgrounds is enabled.
    menu.lightBackground.enabled = lightBackground;
    menu.darkBackground.enabled = !lightBackground;
    return menu;
  }

  public void SetBonus(int bonusCitizens) {
    // The label is the bonus prefixed with a plus sign.
    label.text = string.Format("+{0}", bonusCitizens.ToThousandsString());
  }
  
  public override void RefreshOffset() {
    Offset = target.GetTopPosition();
  }
}
