/*
 * Describes a map region. Decode reads its area, color, the ids of regions it can affect, icon
 * name, menu visibility and a bit mask of allowed directions. CanAffect, IsDirecitonAllowed and
 * GetFirstAllowedDirection answer placement questions from that data. Icon loads its sprite only
 * when first needed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RegionProfile : Profile
{
    /// <summary>
    /// Empty by default, so CanAffect is false for every region when the key is absent.
    /// </summary>
    private List<int> affectableRegions = new List<int>();

    protected string iconPath;

    private Sprite icon;

    public Rect Area { get; protected set; }
    public Color Color { get; protected set; }

    public bool IsDisplayedInMenus { get; protected set; }
    public int AllowedDirections { get; protected set; }

    public Sprite Icon
    {
        get
        {
            // Without an icon name no load is tried, and a failed load is retried on the next
            // access.
            if (icon == null && !string.IsNullOrEmpty(this.iconPath))
            {
                icon = Assets.Load<Sprite>("Icons/Regions/" + this.iconPath);
            }
            return icon;
        }
    }

    public override bool Decode(IDecoder coder)
    {


        // Base fields are read first, and only their result is returned.
        bool success = base.Decode(coder);
        Rect area;
        coder.Get("area", out area, default(Rect));
        Area = area;
        Color color;
        coder.Get("color", out color, Color.white);
        Color = color;
        List<int> affectableRegions;
        if (coder.Get("affectableRegions", out affectableRegions))
        {
            this.affectableRegions = affectableRegions;
        };

        coder.Get("icon", out iconPath, string.Empty);

        bool isDisplayedInMenus;
        coder.Get("isDisplayedInMenus", out isDisplayedInMenus, false);
        IsDisplayedInMenus = isDisplayedInMenus;

        int allowedDirections;
        // 15 sets bits 0 to 3, allowing all four directions.
        coder.Get("allowedDirections", out allowedDirections, 15);
        AllowedDirections = allowedDirections;

        return success;
    }

    public bool CanAffect(RegionProfile regionProfile)
    {
        return affectableRegions.Contains(regionProfile.ProfileId);
    }

    public bool IsDirecitonAllowed(int direction)
    {
        // Direction n is bit n: with AllowedDirections 5, directions 0 and 2 are allowed and 1 is
        // not.
        return (AllowedDirections & (1 << direction)) > 0;
    }

    public int GetFirstAllowedDirection(int startDirection)
    {
        for (int i = startDirection; i < startDirection + 4; i++)
        {
            if (IsDirecitonAllowed(i % 4))
            {
                // Returns the unwrapped index, which can exceed 3: starting at 3 with only
                // direction 0 allowed gives 4. If no direction is allowed, startDirection is
                // returned.
                return i;
            }
        }
        return startDirection;
    }
}
