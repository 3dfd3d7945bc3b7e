/*
 * Places road-editing accept and decline buttons on screen beside a world position and raises an
 * event when either is pressed. TrackObject recomputes the offset on every call from the camera's
 * yaw, so the buttons keep to the same side of the road as the camera turns. SetHidden fades the
 * buttons and turns their input on or off.
 */
using DG.Tweening;
using UnityEngine;

public class RoadEditBillboard : BillboardBaseMenu
{
    [SerializeField]
    private CanvasGroup buttonGroup;

    private LevelObjectController levelObject;

    [SerializeField]
    private float baseOffset;

    public Vector3 CurrentPosition;

    private readonly Vector3 offsetVector = new Vector3(1, 0, 1);

    public delegate void ConstructionAcceptedHandler();
    public delegate void ConstructionCanceledHandler();
    public event ConstructionAcceptedHandler ConstructionAccepted;
    public event ConstructionCanceledHandler ConstructionCanceled;

    public static RoadEditBillboard Create(Vector3 roadPosition)
    {
        var editBillboardController = Load<RoadEditBillboard>();
        editBillboardController.CurrentPosition = roadPosition;
        editBillboardController.Offset = Vector3.one;
        editBillboardController.TrackObject();
        return editBillboardController;
    }

    /// <summary>
    /// Point on a circle of radius baseOffset in the XZ plane; the angle is given in degrees.
    /// </summary>
    private Vector3 GetOffsetEdgePosition(float angle)
    {
        angle *= Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(angle) * baseOffset, 0, Mathf.Sin(angle) * baseOffset);
    }
    
    public LevelObjectController LevelObject
    {
        get { return this.levelObject; }

        set
        {
            this.levelObject = value;
            this.TrackedObject = levelObject.gameObject;
        }
    }

    /// <summary>
    /// Follows CurrentPosition, not TrackedObject. With a camera yaw of 0 the angle is 270°, giving
    /// (0, 0, -baseOffset), so Offset becomes (1, 0, 1 - baseOffset).
    /// </summary>
    public override bool TrackObject()
    {
        Offset = offsetVector + GetOffsetEdgePosition(270 - Camera.transform.eulerAngles.y);

        Vector3 position = Camera.WorldToViewportPoint(CurrentPosition + Offset);
        GetComponent<RectTransform>().anchorMin = position;
        GetComponent<RectTransform>().anchorMax = position;
        // Depth comes from the viewport z plus ZOffset / 100, so a larger ZOffset pushes the
        // billboard further back.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, position.z + ((float)ZOffset / 100));

        return true;
    }

    /// <summary>
    /// Left empty because TrackObject rebuilds Offset on every call.
    /// </summary>
    public override void RefreshOffset()
    {
    }

    public void OnAcceptClicked()
	{
		if (ConstructionAccepted != null)
		{
			ConstructionAccepted();
		}
	}

	public void OnDeclineClicked()
	{
		if (ConstructionCanceled != null)
		{
			ConstructionCanceled();
		}
	}

	public void SetHidden(bool hidden, bool instant = false)
	{
		if (instant)
		{
			buttonGroup.alpha = hidden ? 0 : 1;
		}
		else
		{
			buttonGroup.DOFade(hidden ? 0 : 1, 0.1f);
		}

		// Input is switched at once, so hidden buttons stop taking clicks before the fade ends.
		buttonGroup.blocksRaycasts = !hidden;
	}
}
