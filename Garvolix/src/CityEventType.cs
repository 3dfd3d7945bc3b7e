/// <summary>
/// City event kinds with explicit values: Trade is 0, Selection is 1.
/// </summary>
public enum CityEventType
{
    Trade = 0
    , Selection = 1
}
