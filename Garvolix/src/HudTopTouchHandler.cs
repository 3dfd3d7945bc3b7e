using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class HudTopTouchHandler : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler {

	/// <summary>
	/// The rectangle to be moved down.
	/// </summary>
	[SerializeField]
	private RectTransform toBeMovedDown;

	/// <summary>
	///  The total movement caused by the dragging, vertical bounds
	/// </summary>
	private const int MovementLimit = 900;

	/// <summary>
	/// The starting position to tell if the object has moved enough to not be reset on drag up
	/// </summary>
	private Vector2 startPosition;

	/// <summary>
	/// The tween that restores the position, if one is running
	/// </summary>
	private Tweener resetMovement;

	private bool isDown;

	void Start () {
		startPosition = toBeMovedDown.anchoredPosition;
		// The component is disabled only to stop Update; pointer events still arrive.
		enabled = false;
	}

	#region Touch
	/// <summary>
	/// Raises the drag event.
	/// </summary>
	/// <param name="eventData">Contains information about the touch event</param>
	public void OnDrag(PointerEventData eventData)
	{
		// A drag takes over from a running snap tween so the two do not fight over the position.
		if (resetMovement != null) 
		{
			// If drag to reset gets triggered the position change gets canceled
			resetMovement.Kill ();
		}

		// move the object rect transform position according to the touch position with a clamp for the max movement
		toBeMovedDown.anchoredPosition = new Vector2 (0f, Mathf.Clamp (toBeMovedDown.anchoredPosition.y + eventData.delta.y, startPosition.y - MovementLimit, startPosition.y));
	}

	/// <summary>
	/// Raises the point up event. Should reset position if it has not been moved enough.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerUp(PointerEventData eventData)
	{
		ResetPosition ();
	}

	public void OnPointerDown (PointerEventData eventData)
	{

	}
	#endregion 

	/// <summary>
	/// Resets the position of the hud. Just in case the movement was not enough.
	/// </summary>
	void ResetPosition()
	{
		// Dragging past a tenth of MovementLimit (90 units) flips the state; a shorter drag snaps
		// back.
		if (!isDown) 
		{
			// check if it has been moved enough to be put in place
			if (toBeMovedDown.anchoredPosition.y < startPosition.y - (MovementLimit / 10)) 
			{
				resetMovement = toBeMovedDown.DOAnchorPosY (startPosition.y - MovementLimit, 0.5f);
				isDown = true;
			} 
			else 
			{
				resetMovement = toBeMovedDown.DOAnchorPosY (startPosition.y, 0.5f);
			}
		} 
		else 
		{
			// check if it has been moved enough to be put in place
			if (toBeMovedDown.anchoredPosition.y > startPosition.y - MovementLimit + (MovementLimit / 10)) 
			{
				resetMovement = toBeMovedDown.DOAnchorPosY (startPosition.y, 0.5f);
				isDown = false;
			} 
			else 
			{
				resetMovement = toBeMovedDown.DOAnchorPosY (startPosition.y - MovementLimit, 0.5f);
			}
		}

	}
}
