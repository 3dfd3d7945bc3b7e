/*
 * Describes a hireable manager. Decode reads the look, animation data path, description, cost,
 * perk ids with starting levels, and spoken lines. Perk ids become ManagerPerkProfile objects
 * through GameProfile on the first read of PerkProfiles, and that dictionary drives both
 * GetBaseLevel and ApplyDuration. Animation data is loaded from assets on first use and then
 * reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class ManagerProfile : Profile
{
    /// <summary>
    /// Built lazily from perks; it stays null until PerkProfiles is read.
    /// </summary>
    protected Dictionary<ManagerPerkProfile, int> perkProfiles;
    protected Dictionary<int, int> perks = new Dictionary<int, int>();

    private CharacterLook look;
    private string animationDataPath;
    private SpineAnimationData animationData;

    public SpineAnimationData AnimationData
    {
        // Loads on first access. If the load returns null, it is tried again on the next access.
        get { return animationData ?? (animationData = Assets.Load<SpineAnimationData>("Characters/Animation Data/" + animationDataPath)); }
    }

    public CharacterLook Look
    {
        get { return look; }
        protected set { look = value; }
    }

    public string Description { get; protected set; }

    /// <summary>
    /// Price of hiring the manager; a gem price means the manager is sold for gems only.
    /// </summary>
    public ResourceDictionary Cost { get; protected set; }

    /// <summary>
    /// Perks of the manager with the level each starts at.
    /// </summary>
    public Dictionary<ManagerPerkProfile, int> PerkProfiles
    {
        get
        {
            // Built only once, so it reflects perks as they were at first access. Ids that
            // GameProfile cannot find are left out.
            if (perkProfiles == null)
            {
                perkProfiles = new Dictionary<ManagerPerkProfile, int>();
                foreach (var kvp in perks)
                {
                    var perk = GameProfile.Instance.GetProfile<ManagerPerkProfile>(kvp.Key);
                    if (perk != null)
                    {
                        perkProfiles.Add(perk, kvp.Value);
                    }
                }
            }
            return perkProfiles;
        }
    }

    /// <summary>
    /// Level of the manager before it is hired: 1 plus the starting levels of its perks, as
    /// ManagerState.GetLevel counts them.
    /// </summary>
    public int GetBaseLevel()
    {
        int level = 1;
        foreach (var kvp in PerkProfiles)
        {
            // For perks starting at levels 2 and 0 the result is 1 + 2 + 0 = 3.
            level += kvp.Value;
        }
        return level;
    }

    public long ApplyDuration(long duration)
    {
        foreach (var p in PerkProfiles)
        {
            // Each perk adjusts the same duration in turn with its starting level, so the changes
            // compound in dictionary order.
            p.Key.Perk.ApplyDuration(ref duration, p.Value, p.Key);
        }
        return duration;
    }

    public List<string> HireLines { get; protected set; }
    public List<string> MoodLines { get; protected set; }

    public override bool Decode(IDecoder coder)
    {
        coder.Get("look", ref look);

        // The look is decoded first because the avatar path and the default animation data both
        // depend on its sex.
        look.SetSpineJsonPath(look.IsMale()
            ? "Characters/Avatar/Manager-guy"
            : "Characters/Avatar/Manager-girl");
        coder.Get("animationData", out animationDataPath, look.Sex == CharacterSex.Male ? "manager-male-animation" : "manager-female-animation");
        string description;
        coder.Get("description", out description, "Hello!");
        Description = description;

        // Starts as an empty dictionary, which Cost keeps if the decoder leaves it unchanged.
        ResourceDictionary cost = ResourceDictionary.Create();
        coder.Get<ResourceDictionary>("cost", ref cost);
        Cost = cost;

        // "perks" maps each perk id to the level it starts at.
        Dictionary<int, int> perksList;
        // When perks is absent, the empty dictionary from the field initializer stays.
        if (coder.Get("perks", out perksList))
        {
            perks = perksList;
        }

        IDecoder hireLinesDecoder;
        if (coder.Get("hireLines", out hireLinesDecoder))
        {
            HireLines = new List<string>(hireLinesDecoder.Count);
            for (int i = 0; i < hireLinesDecoder.Count; i++)
            {
                string line;
                // Lines that fail to decode are skipped. Without the key the list is empty, never
                // null.
                if (hireLinesDecoder.Get(i, out line))
                {
                    HireLines.Add(line);
                }
            }
        }
        else
        {
            HireLines = new List<string>();
        }

        IDecoder moodLinesDecoder;
        if (coder.Get("moodLines", out moodLinesDecoder))
        {
            MoodLines = new List<string>(moodLinesDecoder.Count);
            for (int i = 0; i < moodLinesDecoder.Count; i++)
            {
                string line;
                if (moodLinesDecoder.Get(i, out line))
                {
                    MoodLines.Add(line);
                }
            }
        }
        else
        {
            MoodLines = new List<string>();
        }
        
        return base.Decode(coder);
    }
}
