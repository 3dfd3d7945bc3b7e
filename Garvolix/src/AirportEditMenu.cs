/*
 * Provides a factory that loads this menu, which hides the whole HUD while open.
 */
using UnityEngine;

public class AirportEditMenu : BaseMenu
{
    public override HUDState StateOfHUD { get { return HUDState.HideAll; } }

    public static AirportEditMenu Create()
    {
        AirportEditMenu menu = Load<AirportEditMenu>();
        return menu;
    }
}
