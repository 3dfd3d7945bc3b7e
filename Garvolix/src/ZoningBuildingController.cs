/*
 * Shows a zoning area indicator on a building while it is edited. StartEditing creates it with
 * priority, FinishEditing destroys it, and EditAdjust keeps its rotation and position in step
 * during edits. The indicator is sized from the grid footprint and the zoning-effect key with the
 * largest length.
 */
using UnityEngine;
using NanoUtils;

public class ZoningBuildingController : BuildingController
{
    [SerializeField]
    private ZoningAreaIndicator zoningIndicatorPrefab;
    private ZoningAreaIndicator zoningIndicator;

    public override void StartEditing()
    {
        base.StartEditing();
        ShowZoningArea(true);
    }

    public override void FinishEditing()
    {
        base.FinishEditing();
        HideZoningArea();
    }

    public void ShowZoningArea(bool isPriority = false)
    {
        // Buildings without zoning effects show nothing, and an indicator already present is kept
        // as it is, including its priority.
        if (Profile.ZoningEffect.Count == 0 || zoningIndicator != null) 
            return;
        zoningIndicator = Instantiate(zoningIndicatorPrefab);
        zoningIndicator.SetPriority(isPriority);
        var rectTransform = zoningIndicator.GetComponent<RectTransform>();
        rectTransform.SetParent(transform, false);
        rectTransform.localPosition = meshNode.transform.localPosition.SetY(0.001f);
        // Rotation steps are quarter turns, so State.Rotation 1 gives 90 degrees; the indicator
        // sits at the mesh position with y just above 0.
        rectTransform.localEulerAngles = rectTransform.localEulerAngles.SetY(State.Rotation * 90f);

        var largestRadius = Vector2.zero;
        foreach (var pair in Profile.ZoningEffect)
        {
            // The key with the largest vector length wins, and the first one wins on ties. Keys
            // (2, 2) and (3, 1) have lengths 2.83 and 3.16, so (3, 1) is used.
            if (pair.Key.magnitude > largestRadius.magnitude)
            {
                largestRadius = pair.Key;
            }
        }
        zoningIndicator.SetZoning(Profile.SizeOnGrid, largestRadius);
    }
        
    public void HideZoningArea()
    {
        if (zoningIndicator != null)
        {
            Destroy(zoningIndicator.gameObject);
            zoningIndicator = null;
        }
    }

    protected override Vector2 EditAdjust(int rotation)
    {
        var position = base.EditAdjust(rotation);
        if (zoningIndicator != null)
        {
            zoningIndicator.transform.localEulerAngles = zoningIndicator.transform.localEulerAngles.SetY(rotation * 90);
            // The adjusted position is in half tiles: x 1 with a tile width of 2 puts the
            // indicator at local x 1, and its height is kept.
            zoningIndicator.transform.localPosition = new Vector3(position.x * 0.5f * LevelController.Instance.Grid.TileSize.x,
                zoningIndicator.transform.localPosition.y, position.y * 0.5f * LevelController.Instance.Grid.TileSize.y);
        }
        return position;
    }
}
