/// <summary>
/// Abstract base for tutorial billboards such as AreaPointerBillboard; it adds no members to
/// BillboardBaseMenu.
/// </summary>
public abstract class AbstractTutorialBillboard : BillboardBaseMenu {
}
