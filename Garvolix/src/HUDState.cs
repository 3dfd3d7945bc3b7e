/// <summary>
/// HUD visibility bit flags; ShowTop|ShowBottom = 3 shows both, HideAll is zero.
/// </summary>
[System.Flags]
public enum HUDState
{
    HideAll = 0,
    ShowTop = 1,
    ShowBottom = 2,
    AlwaysHide = 4,
}
