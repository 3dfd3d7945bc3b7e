/*
 * Adds a text label and a gems label to the generic popup button.
 */
using UnityEngine;
using UnityEngine.UI;
public class YellowPopupButton : GenericPopupButton
{
    [SerializeField]
    public Text ButtonText;
    [SerializeField]
    public Text GemsLabel;
}
