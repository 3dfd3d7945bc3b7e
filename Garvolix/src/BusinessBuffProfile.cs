/*
 * Describes a buff for businesses and derives its display text. Decode reads type, affected
 * resource, value and duration, and turns the cost once into a fixed ResourceDictionary before
 * decoding the base profile data.
 */
using System;
using NanoUtils;
using UnityEngine;

public class BusinessBuffProfile : Profile
{
    public BusinessBuffType Type { get; protected set; }
    public GameResource AffectedResource { get; protected set; }
    public float Value { get; protected set; }
    public int Duration { get; protected set; }

    public ResourceDictionary Cost { get; protected set; }

    public bool IsAffectingGameResource
    {
        get { return AffectedResource != null; }
    }

    public bool IsPermanent
    {
        // Duration is an int, so this holds only when it is exactly 0, which is also the default
        // when "duration" is absent.
        get { return Math.Abs(Duration) < 0.00001f; }
    }

    public bool IsFree
    {
        get { return Cost.IsEmpty(); }
    }

    public string DisplayedBoost
    {
        get
        {
            // For DurationMultiplier a value of 1 or less counts as a gain, since it shortens the
            // duration; for other types any non-negative value does.
            var positive = Type == BusinessBuffType.DurationMultiplier ? Value <= 1 : Mathf.Sign(Value) >= 0;
            var sign = positive ? "+" : "-";
            // Whole values above 1 show as a multiplier, e.g. 3 gives "3 x"; anything else shows
            // as a percentage, e.g. a Multiplier of 0.25 gives "+25%".
            var boost = Value > 1 && Math.Abs(Value - (int)Value) < 0.00001f
                ? string.Format("{0}{1} x", Mathf.Sign(Value) >= 0 ? string.Empty : "-", (int)Value)
                : string.Format("{0}{1}%", sign, Mathf.RoundToInt(Value * 100));
            return boost;
        }
    }


    public override bool Decode(IDecoder coder)
    {
        var success = true;

        string type;
        coder.Get("type", out type, BusinessBuffType.Multiplier.ToString());
        Type = type.EnumFromString(BusinessBuffType.Multiplier);

        string gameResource;
        coder.Get("affected", out gameResource, string.Empty);
        AffectedResource = GameResource.FromString(gameResource);

        float value;
        coder.Get("value", out value, 1f);
        Value = value;

        int duration;
        coder.Get("duration", out duration, 0);
        Duration = duration;

        ResourceInfo cost = null;
        coder.Get<ResourceInfo>("cost", ref cost);
        Cost = new DirectCostGenerator(cost).Generate();

        return base.Decode(coder) && success;
    }

}
