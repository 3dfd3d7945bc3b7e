/// <summary>
/// Billboard display modes; Standard is 0 and thus the default value.
/// </summary>
public enum BillboardType
{
    Standard = 0,
    Tooltip = 1,
    AlwaysShown = 2,
}
