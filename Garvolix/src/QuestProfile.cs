/*
 * Decodes a quest: texts, category, giver, optional dialogue and linked building, an optional
 * timed section, unlocked features, reward, prerequisites and steps. Required reads are folded
 * into success with &=. Unlike && or ||, this still runs every read after one fails, so all
 * properties are set either way. The base Profile fields are decoded last and must also succeed.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

[Serializable]
public class QuestProfile : Profile
{

    public string Summary { get; private set; }
    public string FinishText { get; private set; }
    public string Category { get; private set; }

    public QuestRewardGenerator Reward { get; private set; }

    //Prerequisites
    public ConditionDictionary Prerequisites { get; private set; }

    //Timed Quests
    public bool IsTimed { get; private set; }
    public int Assigner { get; private set; }
    public int Dialogue { get; private set; }
    public Quests.QuestProgression Progression { get; private set; }
    public long TimedDuration { get; private set; }
    public int TimedExtensionCost { get; private set; }
    public List<Feature> UnlockingFeatures { get; private set; }
    public int LinkedBuilding { get; private set; }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;

        string val;
        success &= coder.Get("category", out val, string.Empty);
        Category = val;

        int intValue;
        IDecoder timedDecoder;
        // A "timed" object marks the quest as timed and must hold duration and extensionCost;
        // without it, both are 0.
        if (coder.Get("timed", out timedDecoder))
        {
            IsTimed = true;
            success &= timedDecoder.Get("duration", out intValue, 0);
            // The duration is decoded as an int and widened to long.
            TimedDuration = intValue;
            success &= timedDecoder.Get("extensionCost", out intValue, 0);
            TimedExtensionCost = intValue;
        }
        else
        {
            IsTimed = false;
            TimedDuration = 0;
            TimedExtensionCost = 0;
        }

        success &= coder.Get("summary", out val, string.Empty);
        Summary = val;
        success &= coder.Get("finishText", out val, string.Empty);
        FinishText = val;
        success &= coder.Get("assigner", out intValue, 0);
        Assigner = intValue;
        // An absent dialogue falls back to DialogueProfile.EMPTY_DIALOGUE and does not affect
        // success.
        coder.Get("dialogue", out intValue, DialogueProfile.EMPTY_DIALOGUE);
        Dialogue = intValue;
        
        // -1 when no building is linked.
        coder.Get("linkedBuilding", out intValue, -1);
        LinkedBuilding = intValue;

        List<string> features;
        coder.Get("unlockingFeatures", out features);
        UnlockingFeatures = new List<Feature>();
        if (features != null)
        {
            foreach (string featureId in features)
            {
                // Unknown feature names become Feature.None instead of being dropped, so the list
                // keeps one entry per name.
                UnlockingFeatures.Add(Utility.EnumFromString(featureId, Feature.None));
            }
        }

        ResourceInfo rewardInfo = null;
        success &= coder.Get("reward", ref rewardInfo);
        // The generator is created even when reward failed to decode.
        Reward = new QuestRewardGenerator(rewardInfo);

        ConditionDictionary prerequisites = new ConditionDictionary();
        success &= coder.Get("prerequisites", ref prerequisites);
        Prerequisites = prerequisites;


        Quests.QuestProgression prog = new Quests.QuestProgression();
        success &= coder.Get("steps", ref prog);
        Progression = prog;

        return base.Decode(coder) && success;
    }
}
