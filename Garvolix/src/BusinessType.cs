public enum BusinessType
{
    /// <summary>
    /// Business is 0 and is the default.
    /// </summary>
    Business, Factory, MaterialShop
}

public static class BusinessTypeExtensions
{
    /// <summary>
    /// The contracts menu a business of this type opens.
    /// </summary>
    public static System.Type GetMenuType(this BusinessType type)
    {
        switch (type)
        {
            case BusinessType.Factory:
                return typeof(FactoryContractsMenu);
            case BusinessType.MaterialShop:
                return typeof(WarehouseContractsMenu);
            default:
                return typeof(BusinessContractsMenu);
        }
    }
}
