/*
 * Turns drags on a UI element into rotation of the level camera's pivot around a tracked world
 * point, about the vertical axis. Nothing happens until Track has been given a point. When a drag
 * ends, the camera controller is asked to fix its pivot.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuRotateTouchController : MonoBehaviour, IDragHandler, IEndDragHandler
{
    private Vector3? target = null;

    public void Track(Vector3 targetObject)
    {
        target = targetObject;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!target.HasValue)
        {
            return;            
        }

        Vector2 fromPoint;
        // The current and previous pointer positions are both mapped into the parent rect's local
        // space, so their angle is measured around the parent's pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, eventData.position, GameController.Instance.UICamera, out fromPoint);

        Vector2 toPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, eventData.position - eventData.delta, GameController.Instance.UICamera, out toPoint);

        float angle = Vector2.Angle(fromPoint, toPoint);
        // The cross product's z gives the turn direction: moving from (0,-1) to (1,0) gives z =
        // -1, so the camera turns +90 degrees.
        angle = Vector3.Cross(fromPoint, toPoint).z < 0 ? angle : -angle;
        
        MoveCameraByAngle(angle);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        LevelTouchController.Instance.CameraController.FixCameraPivot();
    }

    public void MoveCameraByAngle(float angle)
    {
        if (target.HasValue)
        {
            LevelTouchController.Instance.CameraController.pivot.RotateAround(target.Value, Vector3.up, angle);
        }
    }
}
