/// <summary>
/// Visit-mode counterpart of BillboardManager with the split reversed: billboards marked IsVisit
/// are tracked and sorted, and all others are parked hidden under untrackedNode.
/// </summary>
public class BillboardVisitManager : BillboardManager {
	public override void AddBillboardMenu(BillboardBaseMenu billboard, float secondDelay = 0) {
		if(billboard.IsVisit) {
			AddBillboardMenuBase(billboard, secondDelay);
		} else { // untrackedNode handling
			billboard.SetVisible(false);
			billboard.transform.SetParent(untrackedNode, false);
			untrackedBillboards.Add(billboard);
		}
	}

	public override void RemoveBillboardMenu(BillboardBaseMenu billboard) {
		if(!billboard.IsVisit) {
			untrackedBillboards.Remove(billboard);
		}
		RemoveBillboardMenuBase(billboard);
	}
}
