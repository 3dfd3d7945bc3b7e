/*
 * Provides the placement and edit controls for a level object. Create picks which of the store,
 * demolish and sell buttons appear and which accept sprite shows. TrackObject re-derives the
 * anchor offset from the object's bottom and the camera's yaw on every call, and button clicks are
 * passed on through the BuildingRotated and ConstructionAccepted events or through StoreAction.
 * SetHidden fades the whole button group and stops it from catching input while hidden.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;

public class EditBillboard : BillboardBaseMenu
{
    public delegate void BuildingRotationHandler();

    public delegate void ConstructionAcceptedHandler(bool accepted);


    [SerializeField]
    private CanvasGroup buttonGroup;
    [SerializeField]
    protected Button acceptButton;
    [SerializeField]
    protected Button rotateButton;
    [SerializeField]
    protected GameObject sellButton;
    [SerializeField]
    protected GameObject storeButton;
    [SerializeField]
    protected GameObject demolishButton;
    [SerializeField]
    protected Sprite acceptImageCheckmark;
    [SerializeField]
    protected Sprite acceptImageBuy;

    private LevelObjectController levelObject;
    public LevelObjectController LevelObject
    {
        get { return levelObject; }
        set
        {
            levelObject = value;
            // Setting the object also tracks its GameObject, which attaches the billboard to its
            // controller.
            TrackedObject = levelObject.gameObject;
        }
    }
    public Action StoreAction;

    public event BuildingRotationHandler BuildingRotated;
    public event ConstructionAcceptedHandler ConstructionAccepted;

    public static EditBillboard Create(LevelObjectController targetObject, bool newBuilding)
    {
        EditBillboard menu = BillboardBaseMenu.Load<EditBillboard>();
        menu.LevelObject = targetObject;
        menu.TrackedObject = targetObject.gameObject;

        // An action is allowed when its override is off, or when the override is on and its value
        // is true; e.g. OverrideSell true with OverrideSellValue false hides the sell button.
        bool overrideStore = (targetObject.State.OverrideStore && targetObject.State.OverrideStoreValue) ||
                             !targetObject.State.OverrideStore;
        bool overrideSell = (targetObject.State.OverrideSell && targetObject.State.OverrideSellValue) ||
                             !targetObject.State.OverrideSell;
        bool overrideDemolish = (targetObject.State.OverrideDemolish && targetObject.State.OverrideDemolishValue) ||
                             !targetObject.State.OverrideDemolish;

        // New buildings show none of these buttons. Demolish appears only for objects that are
        // neither storable nor sellable, and sell, unlike store and demolish, ignores IsBusy.
        menu.storeButton.SetActive(!newBuilding && targetObject.IsStorable && !targetObject.IsBusy && overrideStore);
        menu.demolishButton.SetActive(!newBuilding && !targetObject.IsStorable && !targetObject.IsSellable && !targetObject.IsBusy
            && overrideDemolish);
        menu.sellButton.SetActive(!newBuilding && targetObject.IsSellable && overrideSell);
        if (newBuilding)
        {
            // For a new building, the accept button shows the buy sprite when the placement cost
            // generates placeholder resources, given how many buildings share its base profile,
            // and shows the checkmark otherwise. Edits of existing objects always show the
            // checkmark.
            var placeholderResources = targetObject.Profile.Cost.GeneratePlacement(
                GameState.Instance.LevelState.AmountOfBuildingsWithBaseProfileId(targetObject.Profile.ProfileId));
            bool noPlaceholders = placeholderResources.IsEmpty();
            menu.acceptButton.image.sprite = noPlaceholders ? menu.acceptImageCheckmark : menu.acceptImageBuy;
        }
        else
        {
            menu.acceptButton.image.sprite = menu.acceptImageCheckmark;
        }

        return menu;
    }


    public override bool TrackObject()
    {
        if (levelObject != null)
        {
            // The offset is rebuilt on every call from the camera's current yaw, e.g. a yaw of 45
            // passes 225, so RefreshOffset has nothing to do; with no level object nothing is
            // tracked.
            Offset = levelObject.GetBottomPosition() + levelObject.GetOffsetEdgePosition(270 - Camera.transform.eulerAngles.y);
            return base.TrackObject();
        }

        return false;
    }

    public override void RefreshOffset()
    {
    }
    

    public void SetAcceptButtonInteractable(bool interactable)
    {
        if (acceptButton != null)
        {
            acceptButton.interactable = interactable;
        }
    }

    public void OnAcceptClicked()
    {
        OnConstructionAccepted(true);
    }

    public void OnDeclineClicked()
    {
        OnConstructionAccepted(false);
    }

    public void OnStoreOrDemolishClicked()
    {
        // Nothing happens when no StoreAction is set.
        if(StoreAction!=null)
        {
            StoreAction();
        }
    }

    public void OnRotateClicked()
    {
        if (BuildingRotated != null)
            BuildingRotated();
    }

    private void OnConstructionAccepted(bool accepted)
    {
        if (ConstructionAccepted != null)
            ConstructionAccepted(accepted);
    }

    public void SetRotateButtonVisible(bool visible)
    {
        rotateButton.gameObject.SetActive(visible);
    }

    public void SetHidden(bool hidden, bool instant = false)
    {
        if (instant)
        {
            buttonGroup.alpha = hidden ? 0 : 1;
        }
        else
        {
            // Raycast blocking changes at once, even while the 0.1 s fade is still running.
            buttonGroup.DOFade(hidden ? 0 : 1, 0.1f);
        }
        buttonGroup.blocksRaycasts = !hidden;
    }
}
