public enum BusinessType
{
    /// <summary>
    /// Business is 0 and is the default.
    /// </summary>
    Business, Factory, MaterialShop
}
