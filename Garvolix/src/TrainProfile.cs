/*
 * Describes a train. Decode reads an unlock requirement, request properties per wagon keyed by
 * wagon number, city names and a waiting time. WagonPropertiesForLevel takes a wagon's curve and
 * returns its step value for a level. IsReady and ActivationLevel read the requirement, so both
 * need Decode to have run first.
 */
using System.Collections.Generic;
using NanoUtils;

public class TrainProfile : Profile
{
    private ConditionDictionary requirement;

    private Dictionary<int, InterpolatedRequestProperties> wagonProperties;

	public List<string> Cities = new List<string>();
    public int WaitingTime = 1;

    public RequestProperties WagonPropertiesForLevel(int wagon, int level)
    {
        InterpolatedRequestProperties wagonProps = wagonProperties.SafeGet(wagon);
        // A null entry for the wagon gives null instead of a step value.
        return wagonProps == null ? null : wagonProps.GetStepValue(level);
    }

    public bool IsReady
    {
        get { return requirement.IsFulfilled(); }
    }

    public int ActivationLevel
    {
        get { return requirement.GetConditionByType<LevelCondition>(0); }
    }

    public List<CollectibleProfile> AvailableCollectibles()
    {
        // Collectibles for the player's current level, leaving out those tagged "special" or
        // "material".
        return GameProfile.Instance.GetCollectiblesWithoutTagsForLevel(GameState.Instance.PlayerState.Level, new[]{"special", "material" });
    }

    public override bool Decode(IDecoder coder)
    {
        bool success = base.Decode(coder);

        requirement = new ConditionDictionary();
        coder.Get("requirement", ref requirement);

        wagonProperties = new Dictionary<int, InterpolatedRequestProperties>();

        IDecoder wagonsDecoder;
        if (coder.Get("wagons", out wagonsDecoder))
        {
            for (int i = 0; i < wagonsDecoder.Count; i++)
            {
                string rank;
                wagonsDecoder.GetKey(i, out rank);

                // Wagon keys are numbers stored as text: "2" maps to wagon 2, while a key that
                // does not parse becomes -1 and is skipped.
                int wagon = Utility.ParseInt(rank, -1);

                if (wagon >= 0)
                {
                    InterpolatedRequestProperties requestProperties = null;
                    if (wagonsDecoder.Get(rank, ref requestProperties))
                    {
                        wagonProperties.Add(wagon, requestProperties);
                    }
                }
            }
        }

		Cities = new List<string>();
        coder.Get("cities", out Cities);
        coder.Get("waitingTime", out WaitingTime, 1);

        // Only the base Profile result is returned; the requirement and wagon reads do not affect
        // it.
        return success;
    }
}
