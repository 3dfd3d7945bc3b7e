/*
 * Tutorial road-edit billboard whose accept button is greyed out and disabled each frame until the
 * building it powers reports IsPowered. Create records that building and reads once whether
 * off-road construction is enabled; when it is, the check is skipped for the billboard's lifetime.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoadEditTutorialBillboard : RoadEditBillboard
{
    [SerializeField]
    private Button acceptButton;
    [SerializeField]
    private Material greyscale;

    private BuildingState buildingToPower;

    private bool ignoreDisconnected;

    public static RoadEditTutorialBillboard Create(Vector3 roadPosition, BuildingState building)
    {
        RoadEditTutorialBillboard editBillboardController = Load<RoadEditTutorialBillboard>();
        editBillboardController.CurrentPosition = roadPosition;
        editBillboardController.Offset = Vector3.one;
        editBillboardController.TrackObject();

        editBillboardController.buildingToPower = building;

        editBillboardController.ignoreDisconnected = GuideManager.Instance.OffRoadConstructionEnabled;

        return editBillboardController;
    }

    private void Update()
    {
        if (!ignoreDisconnected)
        {
            bool isPowered = buildingToPower.IsPowered;
            // A null material restores the button's default look.
            acceptButton.image.material = isPowered ? null : greyscale;
            acceptButton.interactable = isPowered;
        }
    }
}
