/*
 * Receives pointer events on a raycast-target UI image over the level and turns them into camera
 * moves plus tap, long-tap, hold and drag callbacks for the current ILevelTapHandler. A press with
 * at most one touch makes a tap available and schedules ActivateLongTap after 0.5 s; starting a
 * drag, firing a long tap or releasing consumes it, and the release fires LevelTap and OnTap only
 * if it is still available. Update turns a press kept across frames into per-frame hold calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelTouchController : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerUpHandler, IPointerDownHandler
{
    public delegate void LevelTapDelegate(PointerEventData data);
    public delegate void LevelDragBeganDelegate(PointerEventData data);
    public delegate bool LevelLongTapDelegate();

    public event LevelTapDelegate LevelTap;
    public event LevelDragBeganDelegate LevelDragBegan;
    public event LevelLongTapDelegate LevelLongTap;

    private ILevelTapHandler _tapHandler;
    private bool _tapAvailable = false;
    private bool _isHeld = false;
    /// <summary>
    /// Set on press and cleared on release; Update copies it into _isHeld each frame, so hold
    /// callbacks start only from the frame after the press.
    /// </summary>
    private bool _isTriggered;

    /// <summary>
    /// When set, drag events are marked used and LevelTap subscribers are skipped, though the tap
    /// handler still gets OnTap.
    /// </summary>
    public bool AssumedDirectControl = false;

    public CameraController CameraController { get; private set; }

    private readonly List<PointerEventData> _currentTouches = new List<PointerEventData>();

    /// <summary>
    /// Replacing the handler always calls OnExit on the old one, even when the same handler is
    /// assigned again; handlers use this to finish their session.
    /// </summary>
    public ILevelTapHandler TapHandler
    {
        get { return _tapHandler; }
        set
        {
            if (_tapHandler != null)
                _tapHandler.OnExit();

            _tapHandler = value;
        }
    }

    public static LevelTouchController Instance
    {
        get { return GameController.Instance.LevelTouchController; }
    }

    public bool IsHeld
    {
        get
        {
            return _isHeld;
        }
    }

    public void Init()
    {
        CameraController = Camera.main.GetComponent<CameraController>();
        GetComponent<Image>().raycastTarget = true;
    }

    public void RefreshBounds(Rect cameraPivotBounds)
    {
        CameraController.RefreshPivotBounds(cameraPivotBounds);
    }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }

	private void Update () {
        if (Input.GetMouseButton(0) || Input.touchCount > 0)
        {
            if (_isHeld && _isTriggered)
            {
                CameraController.OnHold();
                // Hold positions are sent only with zero or one touch, taken from the touch or
                // else from the mouse.
                if (_tapHandler != null && Input.touchCount <= 1)
                {
                    Vector2 position = (Input.touchCount == 1)
                        ? Input.GetTouch(0).position
                        : new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                    _tapHandler.OnHold(position);
                }
            }
        }

        _isHeld = _isTriggered;
	}

    public void OnBeginDrag(PointerEventData data)
    {
        _tapAvailable = false;

        if (LevelDragBegan != null)
        {
            LevelDragBegan(data);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (AssumedDirectControl)
            data.Use();

        if (_tapHandler != null)
            _tapHandler.OnDrag(data);

        MenuManager.Instance.BillboardManager.ClearTooltip();
        CameraController.OnDrag(data);
        // A drag this frame clears the hold state until Update copies the press flag back.
        _isHeld = false;
    }

    public void OnPointerUp(PointerEventData data)
    {
        _currentTouches.Remove(data);

        if (_tapHandler != null)
        {
            // Release reaches the handler before OnTap, so release cleanup runs first.
            _tapHandler.OnPointerUp(data);

            if (_tapAvailable)
            {
                if (LevelTap != null && !AssumedDirectControl)
                    LevelTap(data);

                _tapHandler.OnTap(data);
                _tapAvailable = false;
            }
        }

        // Cancels a pending long tap so a quick release does not fire it later.
        CancelInvoke("ActivateLongTap");
        CameraController.OnPointerUp(data);
        data.Reset();
        _isTriggered = false;
    }

    public void OnPointerDown(PointerEventData data)
    {
        _currentTouches.Add(data);

        if (_tapHandler != null)
            _tapHandler.OnPointerDown(data);

        // A press that adds a second finger makes no tap available and schedules no long tap.
        if (Input.touchCount <= 1)
        {
            _tapAvailable = true;
            Invoke("ActivateLongTap", 0.5f);
        }
        else
            _tapAvailable = false;

        CameraController.OnPointerDown(data);
        _isTriggered = true;
    }

    private void ActivateLongTap()
    {
        // A LevelLongTap subscriber returning false vetoes the long tap and leaves the tap
        // available for release; with several subscribers only the last result counts.
        if (_tapAvailable && TapHandler != null)
        {
            if (LevelLongTap != null && !LevelLongTap())
                return;

            TapHandler.OnLongTap();
            _tapAvailable = false;
        }
    }

    private void ReleaseTouch(PointerEventData data)
    {
        data.pointerPress = null;
        data.rawPointerPress = null;
        data.pointerEnter = null;
        data.pointerDrag = null;
    }

    /// <summary>
    /// Clears the press, enter and drag targets of every tracked pointer and stops hold; pointers
    /// stay in the list until their OnPointerUp removes them.
    /// </summary>
    public void ReleaseAllLevelTouches()
    {
        for (int i = 0; i < _currentTouches.Count; ++i)
            ReleaseTouch(_currentTouches[i]);

        _isTriggered = false;
    }
}
