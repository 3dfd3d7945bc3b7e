/*
 * Runs an edit session for an existing building. Setup makes this object the level tap handler,
 * keeping the previous one, starts editing, initialises a BuildingTouchHandler and opens an
 * EditBillboard whose accept and rotate buttons call back here. Each input event is forwarded to
 * the touch handler, and its legality result feeds the accept button through
 * ConstructionValidityChanged, the rotate button and the zoning preview. Exit only records the
 * outcome and hands the tap handler back; the LevelTouchController setter then calls OnExit, which
 * deletes, sells, reverts or moves the building, closes the billboard and raises
 * ObjectCompletionHandler.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class BuildingUpgradeManager : ILevelTapHandler
{
    public delegate void ConstructionValidityHandler(bool isValid);
    public delegate void TargetObjectConstructionCompletedHandler();

    /// <summary>
    /// One touch handler per manager; Setup initialises it again for each building edited.
    /// </summary>
    BuildingTouchHandler handler = new BuildingTouchHandler();

    private bool isConstructionAccepted;

    private BuildingController targetObject;
    private LevelGrid grid;

    private EditBillboard billboard;

    public bool IsTargetRegionDisplayed
    {
        get
        {
            return targetObject.Profile.Region.IsDisplayedInMenus;
        }
    }

    private ZoningEditModeHandler zoningHandler;

    /// <summary>
    /// Set by DeleteSelected and SellSelected and checked first in OnExit, so they take precedence
    /// over any accepted placement.
    /// </summary>
    private bool markForDeletion;
    private bool markForSale;

    private ILevelTapHandler previousTapHandler;

    public event TargetObjectConstructionCompletedHandler ObjectCompletionHandler;
    public event ConstructionValidityHandler ConstructionValidityChanged;

    /// <summary>
    /// Building position at the previous tap, starting at the zero vector, used to tell whether two
    /// taps hit an unmoved building.
    /// </summary>
    Vector3 lastTapBuildingPosition;

    public void Setup(BuildingController building, Action storeAction, bool instantShowButtons = false)
    {
        targetObject = building;
        previousTapHandler = LevelTouchController.Instance.TapHandler;
        LevelTouchController.Instance.TapHandler = this;
        grid = LevelController.Instance.Grid;
        targetObject.StartEditing();
        // Passing true lets a press still held from opening edit mode grab the building at the
        // point it touched.
        handler.Init(targetObject, grid, true);

        billboard = EditBillboard.Create(targetObject, false);
        ConstructionValidityChanged += billboard.SetAcceptButtonInteractable;
        // Initial validity checks tile occupancy only, not the region or road rules applied once
        // the building moves.
        SetConstructionValidity(grid.IsGridPositionEmptyOrObject(targetObject, building.State.PositionOnGrid, building.State.SizeOnGrid));

        // Accepting on the billboard goes through Exit, so the move itself happens later in
        // OnExit.
        billboard.ConstructionAccepted += Exit;
        billboard.BuildingRotated += RotateBuilding;
        billboard.SetRotateButtonVisible(handler.CanRotate);

        MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard, 0);
        billboard.gameObject.SetActive(true);
        if (instantShowButtons)
        {
            billboard.SetHidden(false, false);
        }
        else
        {
            billboard.SetHidden(true, true);
        }
        billboard.StoreAction = storeAction;

        zoningHandler = new ZoningEditModeHandler(targetObject, handler, false);
    }

    public void DeleteSelected()
    {
        markForDeletion = true;
        Exit(false);
    }

    public void SellSelected()
    {
        markForSale = true;
        Exit(false);
    }

    private void RotateBuilding()
    {
        bool valid = handler.RotateBuilding();

        SetConstructionValidity(valid);
        billboard.SetRotateButtonVisible(handler.CanRotate);
        zoningHandler.UpdateEditModeZoning(targetObject, handler, valid);
    }

    public void Exit(bool isConstructionAccepted)
    {
        this.isConstructionAccepted = isConstructionAccepted;
        // Only hands back control while this manager is still active; assigning the previous
        // handler is what triggers OnExit here.
        if (LevelTouchController.Instance.TapHandler == this)
        {
            LevelTouchController.Instance.TapHandler = previousTapHandler;
        }
    }

    public void OnExit()
    {
        if (targetObject != null)
        {
            if (markForDeletion)
            {
                handler.RemoveBuilding();
                StateManager.Instance.RemoveBuilding(targetObject, LevelController.Instance);
                LevelController.Instance.RemoveLevelObjectFromLevel(targetObject);
            }
            else if (markForSale)
            {
                handler.RemoveBuilding();
                StateManager.Instance.SellBuilding(targetObject, LevelController.Instance);
                LevelController.Instance.RemoveLevelObjectFromLevel(targetObject);
            }
            else
            {
                // Cancelled edit: snaps the building back to its stored grid position, re-reads
                // that position from the transform and hides nature objects there again.
                if (!isConstructionAccepted)
                {
                    handler.RemoveBuilding();

                    LevelController.Instance.SetObjectPosition(targetObject,
                        grid.GetPosition(targetObject.State.PositionOnGrid));

                    targetObject.State.PositionOnGrid = grid.GetGridPosition(targetObject.transform.position);
                    LevelController.Instance.HideNatureObjects(targetObject.State.PositionOnGrid, targetObject.State.SizeOnGrid);
                }
                else
                {
                    // The building is added back to the level and refreshed only when the state
                    // manager accepts the move.
                    if (StateManager.Instance.MoveBuilding(targetObject, handler.TargetPosition,
                            handler.TargetRotation, LevelController.Instance))
                    {
                        LevelController.Instance.AddLevelObjectToLevel(targetObject);
                        targetObject.RefreshState();
                    }
                }

                targetObject.FinishEditing();
            }

            // Cleared so a repeated OnExit skips building changes; the billboard and zoning
            // cleanup below still run each time.
            targetObject = null;
        }

        // Unsubscribes the billboard from validity updates before closing it.
        ConstructionValidityChanged -= billboard.SetAcceptButtonInteractable;
        billboard.Close();

        zoningHandler.CleanUpZoning(isConstructionAccepted);

        if (ObjectCompletionHandler != null)
            ObjectCompletionHandler();
    }

    private void SetConstructionValidity(bool isValid)
    {
        if (ConstructionValidityChanged != null)
            ConstructionValidityChanged(isValid);
    }

    public bool IsCurrentPositionWithinRegionBounds()
    {
        return handler.IsCurrentPositionWithinRegionBounds();
    }

    private void TryDoubleTap(PointerEventData data)
    {
        // check distance from last tapped building position
        bool isSameBuilding = (lastTapBuildingPosition - targetObject.transform.position).sqrMagnitude < 0.1f;
        // Stored every tap, so a double tap counts only if the building did not move between the
        // two taps (squared distance under 0.1).
        lastTapBuildingPosition = targetObject.transform.position;

        // check tap count to see if it was double tap
        bool isDoubleTap = (Input.touchCount == 1) ? (Input.GetTouch(0).tapCount == 2) : false;

        if (isSameBuilding && isDoubleTap)
        {
            Ray ray = Camera.main.ScreenPointToRay(data.position);
            RaycastHit hit;

            if (targetObject.Raycast(ray, out hit, 200))
            {
                //if you catch your building, confirm edit
                Exit(true);
            }
        }
    }

    public void OnTap(PointerEventData data)
    {
        // The tap first repositions the building, then updates the accept button, rotate button
        // and zoning with the result.
        bool valid = handler.OnTap(data);
        SetConstructionValidity(valid);
        billboard.SetRotateButtonVisible(handler.CanRotate);
        zoningHandler.UpdateEditModeZoning(targetObject, handler, valid);

        // A double tap only confirms when the tapped placement is legal.
        if (valid)
            TryDoubleTap(data);
    }

    public void OnLongTap()
    {
        //Long taps need to be ignored while editing.
    }

    public void OnPointerUp(PointerEventData data)
    {
        handler.OnPointerUp(data);
        // Buttons reappear on every release; OnPointerDown hides them only while the building is
        // grabbed.
        billboard.SetHidden(false, false);
    }

    public void OnDrag(PointerEventData data)
    {
        bool valid = handler.OnDrag(data);
        SetConstructionValidity(valid);
        billboard.SetRotateButtonVisible(handler.CanRotate);
        zoningHandler.UpdateEditModeZoning(targetObject, handler, valid);
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (handler.OnPointerDown(data))
        {
            billboard.SetHidden(true, false);
        }
    }

    public void OnHold(Vector2 position)
    {
        // Hold updates the buttons but not the zoning preview.
        bool valid = handler.OnHold(position);
        SetConstructionValidity(valid);
        billboard.SetRotateButtonVisible(handler.CanRotate);
    }
}
