/*
 * Sizes and toggles the two zoning area images around a building, showing either the priority or
 * the passive image.
 */
using UnityEngine;

public class ZoningAreaIndicator : MonoBehaviour {

    [SerializeField]
    private RectTransform priorityImage;

    [SerializeField]
    private RectTransform passiveImage;

    public void SetPriority(bool priority) {
        priorityImage.gameObject.SetActive(priority);
        passiveImage.gameObject.SetActive(!priority);
    }

    public void SetZoning(Vector2 buildingSize, Vector2 zoningSize) {
        // The zoning margin is added on both sides and the result is scaled by the tile width; a
        // 2x2 building with 1x1 zoning and tile size 10 gives 40 by 40.
        priorityImage.sizeDelta = new Vector2(buildingSize.x + zoningSize.x * 2, buildingSize.y + zoningSize.y * 2) * LevelController.Instance.Grid.TileSize.x;
        passiveImage.sizeDelta = priorityImage.sizeDelta;
    }
}
