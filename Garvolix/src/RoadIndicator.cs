/*
 * Shows up to four directional arrow renderers. Both setters take a direction bitmask where 1 is
 * north, 2 east, 4 south and 8 west, so one call can change several arrows. PlacementColor and
 * DemolitionColor are serialized colors that this class does not read itself.
 */
using UnityEngine;

public class RoadIndicator : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer north;
    [SerializeField]
    private MeshRenderer east;
    [SerializeField]
    private MeshRenderer south;
    [SerializeField]
    private MeshRenderer west;

    [SerializeField]
    public Color PlacementColor = Color.yellow;
    [SerializeField]
    public Color DemolitionColor = Color.red;

    /// <summary>
    /// Creates the RoadIndicator
    /// </summary>
    public static RoadIndicator Create()
    {
        // The prefab is instantiated without a parent, so the caller must place it.
        return Instantiate(Assets.Load<RoadIndicator>("Prefabs/RoadIndicator"));
    }

    /// <summary>
    /// Sets the visibility via the direction value
    /// </summary>
    public void SetArrowVisibility(byte direction, bool visible)
    {
        // Arrows whose bit is not set are left untouched. For example, direction 5 (1|4) toggles
        // north and south only, and 0 changes nothing.
        if ((direction & 4) != 0)
        {
            south.gameObject.SetActive(visible);
        }

        if ((direction & 8) != 0)
        {
            west.gameObject.SetActive(visible);
        }

        if ((direction & 2) != 0)
        {
            east.gameObject.SetActive(visible);
        }

        if ((direction & 1) != 0)
        {
            north.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Sets the color via the direction value
    /// </summary>
    public void SetArrowColor(byte direction, Color color)
    {
        if ((direction & 4) != 0)
        {
            // Renderer.material gives each renderer its own material instance, so recoloring one
            // arrow leaves the other arrows and the shared asset unchanged.
            south.material.color = color;
        }

        if ((direction & 8) != 0)
        {
            west.material.color = color;
        }

        if ((direction & 2) != 0)
        {
            east.material.color = color;
        }

        if ((direction & 1) != 0)
        {
            north.material.color = color;
        }
    }
}
