using DG.Tweening;
using NanoUtils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one cell per resource, built from an inactive template, and formats amounts for rewards,
/// costs and requirements.
/// </summary>
public class ResourceLayout : MonoBehaviour {
    public static Color32 UnsatisfiedRequirementsColor = new Color32(255, 111, 61, 255);

    // Constants.
    // The hex string value should be the same as UnsatisfiedRequirementsColor,
    // which means if the color is changed all colors here should be changed as
    // well.
    public static string UnsatisfiedRequirementsHexColor = "#FF6F3DFF";

    [UnityEngine.SerializeField]
    private string Formatting = "{0:n0}";

    public ResourceLayoutCell RewardCellTemplate;

    /// <summary>
    /// Keyed by resource, so adding a second cell for the same resource throws; Init and Clear
    /// empty it first.
    /// </summary>
    public readonly Dictionary<GameResource, ResourceLayoutCell> Cells = new Dictionary<GameResource, ResourceLayoutCell>();

    private void Awake() {
        // Disable template when game starts.
        if (RewardCellTemplate != null) {
            // The template lives in the layout's own hierarchy, so it is hidden and renamed to
            // keep it from showing as a real cell.
            RewardCellTemplate.gameObject.SetActive(false);
            RewardCellTemplate.gameObject.name += "(template)";
        }
    }

    /// <summary>
    /// Icon positions go through the UI camera with Z zeroed, so only the viewport x and y in the 0
    /// to 1 range are returned.
    /// </summary>
    public Dictionary<GameResource, Vector2> GetViewportPositions() {
        var viewportPositions = new Dictionary<GameResource, Vector2>();

        foreach (var cellPair in Cells) {
            viewportPositions.Add(cellPair.Key,
                Utility.SetZ(GameController.Instance.UICamera.WorldToViewportPoint(cellPair.Value.Icon.transform.position), 0));
        }

        return viewportPositions;
    }

    #region Initializers

    /// <summary>
    /// Every amount goes through the same format string, which is also stored so later AddCell
    /// calls match it.
    /// </summary>
    private void Init(Dictionary<GameResource, int> map, string format) {
        Clear();

        Formatting = format;
        foreach (var pair in map) {
            AddPreformattedCell(pair.Key, String.Format(format, pair.Value));
        }
    }

    /// <summary>
    /// Cells are built from the requirement map, so resources the player holds but that aren't
    /// required get no cell.
    /// </summary>
    private void Init(ResourceDictionary resources, ResourceDictionary requirements, string singleFormat, string doubleFormat) {
        Clear();

        Formatting = singleFormat;
        var map = requirements.GetResourceMap();
        foreach (var pair in map) {
            int resourceAmount = resources.Get(pair.Key);
            // Balances like "5/10" are shown for positive IDs and for stars and gold; any other
            // resource shows only the required amount.
            bool showBalance = pair.Key.ID > 0 || pair.Key == GameResource.Stars || pair.Key == GameResource.Gold;
            string text = showBalance ? String.Format(doubleFormat, resourceAmount, pair.Value) : String.Format(singleFormat, pair.Value);
            var cell = AddPreformattedCell(pair.Key, text);
            // A resource is satisfied when the player holds at least as much as required, so
            // exactly 10 of 10 counts.
            cell.SetSatisfied(resourceAmount >= pair.Value);
        }
    }

    /// <summary>
    /// Initializes the layout with a reward resource dictionary
    /// </summary>
    public void InitWithReward(ResourceDictionary resources)
    {
        InitWithResourceMap(resources.GetResourceMap());
    }

    /// <summary>
    /// Initializes with a generic dictionary
    /// </summary>
    public void InitWithResourceMap(Dictionary<GameResource, int> map)
    {
        Init(map, "+{0:n0}");
    }

    /// <summary>
    /// Initializes the layout with a cost resource dictionary
    /// </summary>
    public void InitWithCost(ResourceDictionary resources)
    {
        Init(resources.GetResourceMap(), "{0:n0}");
    }

    /// <summary>
    /// Initializes the layout with resources and requirements resource dictionaries.
    /// </summary>
    public void InitWithRequirements(ResourceDictionary resources, ResourceDictionary requirements)
    {
        // Requirement text is bold: 1234 held of 5000 renders as "<b>1,234/5,000</b>".
        Init(resources, requirements, "{0:n0}", "<b>{0:n0}/{1:n0}</b>");
    }

    /// <summary>
    /// Initializes the layout with a resource Dictionary, appending an 'x' to the amount.
    /// </summary>
    public void InitWithAmount(ResourceDictionary resources)
    {
        Init(resources.GetResourceMap(), "x{0:n0}");
    }

    /// <summary>
    /// Initializes the layout with a map using the set Formatting
    /// </summary>
    public void InitPreformattedMap(Dictionary<GameResource, int> map)
    {
        // Reuses the last format set by an Init call, or the serialized default "{0:n0}".
        Init(map, Formatting);
    }

    /// <summary>
    /// Initializes the layout with resources using the set Formatting
    /// </summary>
    public void InitPreformatted(ResourceDictionary resources)
    {
        InitPreformattedMap(resources.GetResourceMap());
    }
    #endregion

    #region Adders

    /// <summary>
    /// Adds a new cell without formatting the number, which is used for custom formatting.
    /// </summary>
    public ResourceLayoutCell AddPreformattedCell(GameResource resource, String text)
    {
        // The text is set before parenting, so the width adjustment in the cell's Init runs on the
        // template's measured sizes.
        var cell = GameObject.Instantiate(RewardCellTemplate).Init(resource.Sprite, text, resource);
        cell.transform.SetParent(transform, false);
        cell.gameObject.SetActive(true);
        // Throws on a duplicate resource, after the new object is already instantiated and
        // parented.
        Cells.Add(resource, cell);
        return cell;
    }

    /// <summary>
    /// Adds a new cell using the set Formatting.  Don't use this method if you need custom formatting.
    /// </summary>
    public ResourceLayoutCell AddCell(GameResource resource, int amount)
    {
        string text = String.Format(Formatting, amount);
        return AddPreformattedCell(resource, text);
    }

    /// <summary>
    /// Adds a cell with an empty collectible icon and amount as the text
    /// </summary>
    public ResourceLayoutCell AddSecretCollectibleCell(String text)
    {
        return AddPreformattedCell(GameResource.EmptyCollectible, text);
    }

    /// <summary>
    /// Concealed resources are disguised as the empty collectible (space instead of the collectible icon).
    /// </summary>
    public void ObscureResourceCell(GameResource resource)
    {
        // The dictionary can't be changed while it is enumerated, so the key is kept and removed
        // after the loop.
        GameResource obscuredResource = null;

        //Looping through each cell here
        foreach (var cell in Cells)
        {
            // If the cell is one we want to obscure...
            if (cell.Key.Equals(resource))
            {
                // Only one cell can be keyed as the empty collectible, so a further one is disguised in place
                if (Cells.ContainsKey(GameResource.EmptyCollectible))
                {
                    cell.Value.Init(GameResource.EmptyCollectible.Sprite, cell.Value.Text.text, GameResource.EmptyCollectible);
                    break;
                }

                // Save the resource in the cell so we know which resource it was
                obscuredResource = cell.Key;

                // Add a cell with the same amount but with an empty collectible icon
                AddSecretCollectibleCell(cell.Value.Text.text);

                // Destroy the original cell
                Destroy(cell.Value.gameObject);
                // Leaving right away keeps the enumeration from going on after the replacement
                // cell was added to Cells.
                break;
            }
        }

        if(obscuredResource != null)
        {
            Cells.Remove(obscuredResource);
        }
    }

    /// <summary>
    /// Cells whose resource ID is zero are reported under the given collectible, so a fly-to effect
    /// can aim at the obscured slot.
    /// </summary>
    public Dictionary<GameResource, Vector2> GetViewportPositions(CollectibleProfile replacementCollectible)
    {
        var viewportPositions = new Dictionary<GameResource, Vector2>();

        foreach (var cellPair in Cells)
        {
            // If count is zero then it's the empty collectible
            if (cellPair.Key.ID == 0)
            {
                viewportPositions.Add(GameResource.Collectible(replacementCollectible),
                    Utility.SetZ(GameController.Instance.UICamera.WorldToViewportPoint(cellPair.Value.Icon.transform.position), 0));
            }
            else
            {
                viewportPositions.Add(cellPair.Key,
                    Utility.SetZ(GameController.Instance.UICamera.WorldToViewportPoint(cellPair.Value.Icon.transform.position), 0));
            }
        }

        return viewportPositions;
    }

    #endregion

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the old cell objects stay in the hierarchy
    /// until then.
    /// </summary>
    public void Clear()
    {
        foreach (var cell in Cells.Values)
            Destroy(cell.gameObject);

        Cells.Clear();
    }
}
