using System;
using System.Collections.Generic;
using UnityEngine;

public class ManagerPerkProfile : Profile
{
    public double Bonus { get; protected set; }
    public ManagerPerk Perk { get; protected set; }
    /// <summary>
    /// Fraction added to the bonus by every level (0.05 is shown as 5%).
    /// </summary>
    public double LevelUpBonus { get; protected set; }
    /// <summary>
    /// Highest level the perk can be upgraded to.
    /// </summary>
    public int MaxLevel { get; protected set; }
    public string Description { get; protected set; }

    /// <summary>
    /// Upgrade costs by level; the first entry is the cost of level 1.
    /// </summary>
    protected List<ResourceDictionary> costs = new List<ResourceDictionary>();

    /// <summary>
    /// Bonus of the perk at the given level.
    /// </summary>
    public double GetBonusForLevel(int level)
    {
        return Bonus + level * LevelUpBonus;
    }

    /// <summary>
    /// Cost of upgrading the perk to the given level; past the last listed level the last cost holds.
    /// </summary>
    public ResourceDictionary GetCostForLevel(int level)
    {
        if (costs.Count == 0)
        {
            return ResourceDictionary.Create();
        }
        return costs[Mathf.Clamp(level - 1, 0, costs.Count - 1)];
    }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;

        double bonus;
        coder.Get("bonus", out bonus, 0.0);
        Bonus = bonus;

        double levelUpBonus;
        coder.Get("levelUpBonus", out levelUpBonus, 0.0);
        LevelUpBonus = levelUpBonus;

        int maxLevel;
        coder.Get("maxLevel", out maxLevel, 0);
        MaxLevel = maxLevel;

        string description;
        coder.Get("description", out description, string.Empty);
        Description = description;

        List<ResourceDictionary> costList;
        if (coder.Get("costs", out costList))
        {
            costs = costList;
        }

        ManagerPerk perk = null;

        string perkType;
        coder.Get("perk", out perkType, string.Empty);
        // The perk class name is the data value plus "Perk"; an unknown name leaves Perk null and
        // fails the decode.
        Type type = System.Type.GetType(perkType + "Perk");
        if (type != null)
        {
            perk = Activator.CreateInstance(type) as ManagerPerk;
        }
        success &= perk != null;

        Perk = perk;

        return base.Decode(coder) && success;
    }
}
