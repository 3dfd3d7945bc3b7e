/*
 * Sends visit taps to the tapped object's visit handler, skipping events already used; long taps
 * are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class VisitTapHandler : StandardTapHandler
{
    public override void OnTap(PointerEventData data)
    {
        if (data.used) return;

        var fetchedObject = RaycastSingleTarget<LevelObjectController>() ?? TargetOnGridPosition();
        if (fetchedObject != null)
        {
            fetchedObject.OnVisitTap();
        }
    }


    public override void OnLongTap()
    {
    }
}
