using System;
using UnityEngine;

public class ManagerPerkProfile : Profile
{
    public double Bonus { get; protected set; }
    public ManagerPerk Perk { get; protected set; }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;

        double bonus;
        coder.Get("bonus", out bonus, 0.0);
        Bonus = bonus;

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
