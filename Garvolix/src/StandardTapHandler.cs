using UnityEngine;
using UnityEngine.EventSystems;


public class StandardTapHandler : ILevelTapHandler
{
    public virtual void OnTap(PointerEventData data)
    {
        // A tap already consumed by another handler, such as the UI, is ignored.
        if (data.used)
            return;

        var fetchedObject = RaycastSingleTarget<LevelObjectController>();
        // If the raycast hits nothing, the object covering the touched grid cell is used instead.
        fetchedObject = fetchedObject ? fetchedObject : TargetOnGridPosition();

        if (fetchedObject != null)
        {
            fetchedObject.OnTap();
        }
    }


    public virtual void OnLongTap()
    {
        var fetchedObject = RaycastSingleTarget<LevelObjectController>();
        fetchedObject = fetchedObject ? fetchedObject : TargetOnGridPosition();

        if (fetchedObject != null)
        {
            fetchedObject.OnLongTap();
        }
    }


    public void OnPointerDown(PointerEventData data)
    {
    }


    public void OnDrag(PointerEventData data)
    {
    }


    public void OnPointerUp(PointerEventData data)
    {
    }


    public void OnHold(Vector2 position)
    {
    }


    public void OnExit()
    {
    }

    protected LevelObjectController TargetOnGridPosition()
    {
        LevelController levelController = LevelController.Instance;
        if (levelController == null)
            return null;

        // A single touch, or the mouse when there is no touch, picks a target. Multitouch yields
        // null, so the tap does nothing.
        if (Input.touchCount <= 1)
        {
            return levelController.Grid.GetLevelObjectOnGridPosition(levelController.Grid.ScreenToGridPosition(NanoUtils.Utility.GetTapOrMousePosition()));
        }
        return null;
    }

    /// <summary>
    /// Returns null when there is no main camera, no level, or more than one touch. With no touch
    /// the mouse position is used.
    /// </summary>
    protected T RaycastSingleTarget<T>() where T : LevelObjectController
    {
        Camera inputCamera = Camera.main;
        LevelController levelController = LevelController.Instance;

        if (inputCamera == null || levelController == null)
            return null;

        if (Input.touchCount <= 1)
        {
            return levelController.GetObjectForRay<T>(inputCamera.ScreenPointToRay(NanoUtils.Utility.GetTapOrMousePosition()));
        }
        return null;
    }
}
