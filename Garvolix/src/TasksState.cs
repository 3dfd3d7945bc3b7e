using System.Collections.Generic;
using NanoUtils;

/// <summary>
/// Saved tasks of the player: active and completed quests, achievements, tweets on screen and the
/// airport, port and train station sub-states. GameState.Decode creates it before decoding, so a
/// save without the key still has every part.
/// </summary>
public class TasksState : IMultiSerializable
{
    public AirportState Airport = new AirportState();
    public PortState Port = new PortState();
    public PortOrderData PortOrder = new PortOrderData();
    public TrainStationState TrainStation = new TrainStationState();

    /// <summary>
    /// Quests started and not yet completed, by quest profile id.
    /// </summary>
    public Dictionary<int, Quests.ActiveQuestData> ActiveQuests = new Dictionary<int, Quests.ActiveQuestData>();
    public List<int> CompletedQuests = new List<int>();

    /// <summary>
    /// Achievement progress by achievement profile id; LoadAchievements adds the missing ones.
    /// </summary>
    public Dictionary<int, AchievementData> Achievements = new Dictionary<int, AchievementData>();

    private List<BaseTweet> activeTweets = new List<BaseTweet>();
    /// <summary>
    /// When a tweet of each type was last shown or hidden.
    /// </summary>
    public Dictionary<TweetType, long> TweetTimes = new Dictionary<TweetType, long>();

    #region Quests
    public Quests.ActiveQuestData StartQuest(QuestProfile quest, long time)
    {
        var activeQuest = new Quests.ActiveQuestData();
        activeQuest.InitWithQuestProfile(quest, time);
        ActiveQuests[quest.ProfileId] = activeQuest;
        return activeQuest;
    }

    /// <summary>
    /// Moves the quest from the active ones to the completed ones, so it is never offered again.
    /// </summary>
    public void CompleteQuest(int questId)
    {
        ActiveQuests.Remove(questId);
        if (!CompletedQuests.Contains(questId))
            CompletedQuests.Add(questId);
    }

    /// <summary>
    /// True once the quest was started, whether it is still active or already completed.
    /// </summary>
    public bool IsQuestActivated(int questId)
    {
        return ActiveQuests.ContainsKey(questId) || CompletedQuests.Contains(questId);
    }

    public bool IsQuestCompleted(int questId)
    {
        return CompletedQuests.Contains(questId);
    }

    /// <summary>
    /// The active quest of the category, or null; each category runs one quest at a time.
    /// </summary>
    public Quests.ActiveQuestData QuestForCategory(string category)
    {
        foreach (Quests.ActiveQuestData quest in ActiveQuests.Values)
        {
            if (quest.Profile.Category == category)
                return quest;
        }
        return null;
    }

    public bool IsCategoryAvailable(string category)
    {
        return QuestForCategory(category) == null;
    }

    /// <summary>
    /// Drops saved active quests whose profile no longer exists or that were already completed.
    /// </summary>
    public void CleanUnavailableQuests()
    {
        List<int> toRemove = new List<int>();
        foreach (KeyValuePair<int, Quests.ActiveQuestData> entry in ActiveQuests)
        {
            if (entry.Value.Profile == null || CompletedQuests.Contains(entry.Key))
                toRemove.Add(entry.Key);
        }
        foreach (int id in toRemove)
        {
            ActiveQuests.Remove(id);
        }
    }
    #endregion

    #region Achievements
    /// <summary>
    /// Adds a fresh entry for every achievement profile the save does not hold yet.
    /// </summary>
    public void LoadAchievements()
    {
        foreach (Profile p in GameProfile.Instance.GetAllProfiles<AchievementProfile>())
        {
            if (!Achievements.ContainsKey(p.ProfileId))
                Achievements.Add(p.ProfileId, new AchievementData((AchievementProfile) p));
        }
    }
    #endregion

    #region Tweets
    public IEnumerable<BaseTweet> ActiveTweets
    {
        get { return activeTweets; }
    }

    /// <summary>
    /// Returns false when the tweet is already held (the same object or the same tweet id).
    /// </summary>
    public bool AddTweet(BaseTweet tweet)
    {
        foreach (BaseTweet t in activeTweets)
        {
            if (t == tweet || (tweet.TweetId != 0 && t.TweetId == tweet.TweetId))
                return false;
        }
        activeTweets.Add(tweet);
        return true;
    }

    public void RemoveTweet(BaseTweet tweet)
    {
        activeTweets.Remove(tweet);
    }
    #endregion

    #region Saving
    public void Encode(IEncoder coder)
    {
        coder.Add("airport", Airport);
        coder.Add("port", Port);
        coder.Add("portOrder", PortOrder);
        coder.Add("trainStation", TrainStation);

        IEncoder quests = coder.CreateObject();
        foreach (KeyValuePair<int, Quests.ActiveQuestData> entry in ActiveQuests)
        {
            quests.Add(entry.Key.ToString(), entry.Value);
        }
        coder.Add("activeQuests", quests);
        coder.Add("completedQuests", CompletedQuests);

        IEncoder achievements = coder.CreateArray();
        foreach (AchievementData data in Achievements.Values)
        {
            achievements.Add(data);
        }
        coder.Add("achievements", achievements);

        IEncoder tweets = coder.CreateArray();
        foreach (BaseTweet tweet in activeTweets)
        {
            tweets.Add(tweet);
        }
        coder.Add("activeTweets", tweets);

        IEncoder times = coder.CreateObject();
        foreach (KeyValuePair<TweetType, long> entry in TweetTimes)
        {
            times.Add(entry.Key.ToString(), entry.Value);
        }
        coder.Add("tweetTimes", times);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("airport", ref Airport);
        coder.Get("port", ref Port);
        coder.Get("portOrder", ref PortOrder);
        coder.Get("trainStation", ref TrainStation);

        IDecoder quests;
        if (coder.Get("activeQuests", out quests))
        {
            for (int i = 0; i < quests.Count; i++)
            {
                Quests.ActiveQuestData quest = null;
                if (quests.Get(i, ref quest) && quest != null && quest.Profile != null)
                {
                    ActiveQuests[quest.Profile.ProfileId] = quest;
                }
            }
        }
        List<int> completed;
        if (coder.Get("completedQuests", out completed))
        {
            CompletedQuests = completed;
        }

        IDecoder achievements;
        if (coder.Get("achievements", out achievements))
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                AchievementData data = null;
                if (achievements.Get(i, ref data) && data != null && data.Profile != null)
                {
                    Achievements[data.Profile.ProfileId] = data;
                }
            }
        }

        IDecoder tweets;
        if (coder.Get("activeTweets", out tweets))
        {
            for (int i = 0; i < tweets.Count; i++)
            {
                // The tweet subclass comes from the class tag the encoder writes.
                BaseTweet tweet = null;
                if (tweets.GetNullable(i, ref tweet) && tweet != null)
                {
                    activeTweets.Add(tweet);
                }
            }
        }

        IDecoder times;
        if (coder.Get("tweetTimes", out times))
        {
            for (int i = 0; i < times.Count; i++)
            {
                string key;
                long time;
                if (times.GetKey(i, out key) && times.Get(key, out time, 0L))
                {
                    TweetTimes[Utility.EnumFromString(key, TweetType.Casual)] = time;
                }
            }
        }
        return true;
    }
    #endregion
}
