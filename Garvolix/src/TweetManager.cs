/*
 * Keeps tweets on screen, up to MAX_TWEETS at a time. It restores saved tweets and makes new
 * casual and demand tweets on delays set per tweet type. Update is polled: it loads the
 * configuration lazily, restores the saved active tweets once, expires timed demands, then tries a
 * demand and a casual tweet once that type's last registered time plus its delay has passed.
 * ShowTweet checks that the Tweets feature is unlocked and that there is room; demand and casual
 * tweets that do not fit are dropped and only their time is registered, while other kinds are
 * queued and shown by HideTweet when a slot frees. A demand ends either by timing out, which gives
 * a negative response, or through a matching ContractStarted event, which gives a positive
 * response and possibly a reward; ActiveTweets is the on-screen set, while state.ActiveTweets is
 * the persisted set kept by state.AddTweet and RemoveTweet.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public class TweetManager : IEventListener
{
    public delegate void TweetAdded(BaseTweet tweet);
    public delegate void TweetRemoved(BaseTweet tweet);

    private TweetConfiguration config;
    private TasksState state;
    private PlayerState playerState;
    private StateManager stateManager;

    /// <summary>
    /// Capacity of ActiveTweets; ShowTweet, the queue drain in HideTweet and CanShowTweet all
    /// compare against it.
    /// </summary>
    public const int MAX_TWEETS = 1;

    /// <summary>
    /// Profile ids of every CharacterProfile, filled once in the constructor; FindCharacter checks
    /// tweet data against these and falls back to a random entry.
    /// </summary>
    private int[] availableCharacters;
    private bool updateInProgress    = false;
    /// <summary>
    /// Set once InitState has restored the saved tweets, so the restore does not run a second time.
    /// </summary>
    private bool initialized         = false;

    public List<BaseTweet> ActiveTweets = new List<BaseTweet>();
    /// <summary>
    /// Holds tweets other than demand and casual that arrived while ActiveTweets was full;
    /// HideTweet drains it in FIFO order.
    /// </summary>
    private Queue<BaseTweet> tweetQueue = new Queue<BaseTweet>();

    public TweetManager(StateManager sm)
    {
        stateManager = sm;
        state = sm.GameState.TasksState;
        playerState = sm.GameState.PlayerState;

        List<Profile> avaChars = GameProfile.Instance.GetAllProfiles<CharacterProfile>();
        availableCharacters = new int[avaChars.Count];
        for (int i=0; i<avaChars.Count; i++)
        {
            availableCharacters[i] = avaChars[i].ProfileId;
        }

        // Registers for the events listed in GetSubscriptions; Clean removes the subscription.
        EventManager.Instance.Subscribe(this);
    }

    public static TweetManager Instance
    {
        get { return GameController.Instance.TweetManager; }
    }

    public static event TweetAdded OnTweetAdded;
    public static event TweetRemoved OnTweetRemoved;

    public void Init()
    {
        InitState();
    }

    public void Clean()
    {
        EventManager.Instance.Unsubscribe(this);
    }

    /// <summary>
    /// Returns false while the configuration cannot be loaded, which makes Update skip its whole
    /// pass; loading is retried on every later call until it succeeds.
    /// </summary>
    private bool InitState()
    {
        if (config == null)
        {
            config = TweetConfiguration.Load();
            if (config != null)
            {
                config.Split();
            }
            else
            {
                return false;
            }
        }

        if (!initialized)
        {
            // Expired demands are gathered first and completed after the loop, because
            // CompleteDemand calls HideTweet, which removes entries from state.ActiveTweets while
            // it is being enumerated.
            List<DemandTweet> expiredTweets = new List<DemandTweet>();
            foreach (BaseTweet tweet in state.ActiveTweets)
            {
                DemandTweet demand = tweet as DemandTweet;
                if (demand != null)
                {
                    // All demands need this case
                    if (this.IsExpired(demand))
                    {
                        expiredTweets.Add(demand);
                    }
                    else
                    {
                        this.ShowTweet(tweet);
                    }
                }
                else
                {
                    // All the rest are one-live cases and must
                    // be simply restored.
                    this.ShowTweet(tweet);
                }
            }

            foreach (DemandTweet tweet in expiredTweets)
            {
                // Completed as failures, so each gets a negative response tweet.
                this.CompleteDemand(tweet, false);
            }


            initialized = true;
        }

        return true;
    }

    public void Update()
    {
        if (updateInProgress == false)
        {
            if (InitState())
            {
                updateInProgress = true;

                // Demand tweets time out after a while
                // so they must be checked all the time.
                List<DemandTweet> expiredTweets = new List<DemandTweet>();
                // Same gather-then-complete order as in InitState, since CompleteDemand changes
                // ActiveTweets.
                foreach (BaseTweet tweet in ActiveTweets)
                {
                    DemandTweet demand = tweet as DemandTweet;
                    if (demand != null)
                    {
                        if (this.IsExpired(demand))
                        {
                            expiredTweets.Add(demand);
                        }
                    }
                }

                foreach (DemandTweet tweet in expiredTweets)
                {
                    this.CompleteDemand(tweet, false);
                }

                // Demand tweets can only be generated after some time
                // has passed since the last demand, simple case.
                long currentTime = NanoTime.CurrentTime;
                // A type with no recorded time is tried at once. Example: last demand registered
                // at 1000 with tweetDelayDemand 300 allows a new demand once currentTime reaches
                // 1300; the parameter defaults to 0.
                if (state.TweetTimes.ContainsKey(TweetType.Demand))
                {
                    if (currentTime >= state.TweetTimes[TweetType.Demand] + Parameters.Instance.LongForKey("tweetDelayDemand", 0))
                    {
                        ShowDemandTweet();
                    }
                }
                else
                {
                    ShowDemandTweet();
                }

                // Simple format for casual tweets as well.
                if (state.TweetTimes.ContainsKey(TweetType.Casual))
                {
                    if (currentTime >= state.TweetTimes[TweetType.Casual] + Parameters.Instance.LongForKey("tweetDelayCasual", 0))
                    {
                        ShowCasualTweet();
                    }
                }
                else
                {
                    ShowCasualTweet();
                }
            }
        }

        updateInProgress = false;
    }

    /// <summary>
    /// Returns true only when the tweet was added to ActiveTweets; being queued or dropped both
    /// return false.
    /// </summary>
    public bool ShowTweet(BaseTweet tweet)
    {
        if (!playerState.IsUnlocked(Feature.Tweets))
        {
            return false;
        }

        long currentTime = NanoTime.CurrentTime;
        if (ActiveTweets.Count < MAX_TWEETS)
        {
            // Check that we don't allow tweets of the same type simultaneously.
            bool shouldWait = false;
            foreach (BaseTweet t in ActiveTweets)
            {
                if (t.Type == tweet.Type)
                {
                    shouldWait = true;
                    break;
                }
            }
            // A demand or casual tweet of a type already on screen is refused, and its time is
            // registered so that type's delay restarts.
            if (shouldWait)
            {
                // Allways register time of the last tweet of the same type
                // to avoid flooding when tweets are activated sporadically.
                if (tweet.IsDemand || tweet.IsCasual)
                {
                    this.RegisterTime(tweet.Type, currentTime);
                    return false;
                }
            }

            AddTweetToActiveSet(tweet, currentTime);
            return true;
        }
        else
        {
            // No room: demand and casual tweets are dropped and their delay restarts from now,
            // while every other kind waits in tweetQueue.
            if (tweet.IsDemand || tweet.IsCasual)
            {
                RegisterTime(tweet.Type, currentTime);
            }
            else
            {
                tweetQueue.Enqueue(tweet);
            }
        }

        return false;
    }

    /// <summary>
    /// The tweet is removed from persisted state even if it is not on screen. Only an on-screen
    /// tweet registers its type's time, raises OnTweetRemoved and lets queued tweets fill the freed
    /// slots; a dequeued tweet that ShowTweet refuses is not put back.
    /// </summary>
    public void HideTweet(BaseTweet tweet)
    {
        state.RemoveTweet(tweet);
        if (ActiveTweets.Contains(tweet))
        {
            ActiveTweets.Remove(tweet);
            RegisterTime(tweet.Type, NanoTime.CurrentTime);
            if (TweetManager.OnTweetRemoved != null)
            {
                TweetManager.OnTweetRemoved(tweet);
            }

            while (ActiveTweets.Count < MAX_TWEETS && tweetQueue.Count > 0)
            {
                if (!ShowTweet(tweetQueue.Dequeue()))
                    break;
            }
        }
    }

    /// <summary>
    /// A demand is persisted, and stateManager hears of it only if state.AddTweet accepted it.
    /// Tweets flagged AddToState are persisted, and the rest register their type's time on display;
    /// responses among the rest are also persisted.
    /// </summary>
    private void AddTweetToActiveSet(BaseTweet tweet, long time)
    {
        ActiveTweets.Add(tweet);
        SoundManager.Instance.PlaySoundEffect(tweet.SoundEffect, false);

        if (tweet.IsDemand)
        {
            if (state.AddTweet(tweet))
                stateManager.TweetDemandReceived(tweet as DemandTweet, time);
        }
        else if (tweet.AddToState)
        {
            state.AddTweet(tweet);
        }
        else
        {
            RegisterTime(tweet.Type, time);
            if (tweet.IsResponse)
            {
                state.AddTweet(tweet);
            }
        }

        if (TweetManager.OnTweetAdded != null)
        {
            TweetManager.OnTweetAdded(tweet);
        }
    }

    /// <summary>
    /// Overwrites the last time for the type, which Update adds its delay to.
    /// </summary>
    private void RegisterTime(TweetType type, long currentTime)
    {
        state.TweetTimes[type] = currentTime;
    }

    public bool CanShowTweet()
    {
        return playerState.IsUnlocked(Feature.Tweets) && ActiveTweets.Count < MAX_TWEETS;
    }

    public void ShowCasualTweet()
    {
        if (!playerState.IsUnlocked(Feature.Tweets))
        {
            return;
        }

        // A null pick ends the call without a tweet.
        TweetData data = config.CasualTweets.Random();
        if (data == null) return;

        BaseTweet tweet = new BaseTweet(data.Type, FindCharacter(data.Character), NanoText.TweetFormat(data.Message, false), false);
        ShowTweet(tweet);
    }

    public void ShowDemandTweet()
    {
        if (!playerState.IsUnlocked(Feature.Tweets))
        {
            return;
        }

        TweetData data = config.DemandTweets.Random();
        if (data == null) return;
        // The demand concerns a random available contract; with none available GenerateEventOfType
        // returns null and no demand is made. The contract's name goes into the message, and the
        // demand ends at now plus tweetDurationDemand.
        EventData eventData = GenerateEventOfType(data.ActionType);
        if (eventData != null) {
            string name = GameProfile.Instance.NameForProfile(eventData.Get<int>("profileId"));
            BaseTweet tweet = new DemandTweet(FindCharacter(data.Character), NanoText.TweetFormat(data.Message, true, name), eventData, data.PositiveResponse, data.NegativeResponse, NanoTime.CurrentTime + Parameters.Instance.LongForKey("tweetDurationDemand", 0));
            ShowTweet(tweet);
        }
    }

    public void ShowResponseTweet(DemandTweet demand, bool positive = true)
    {
        if (!this.playerState.IsUnlocked(Feature.Tweets))
        {
            return;
        }

        // Past the unlock check, the demand time is registered and stateManager is told of
        // completion whether or not ShowTweet found room for the response.
        ResponseTweet response = new ResponseTweet(demand.CharacterID, positive
            ? NanoText.TweetFormat(demand.PositiveResponse, false)
            : NanoText.TweetFormat(demand.NegativeResponse, false));
        if (positive)
        {
            response.Reward = GenerateReward(demand);
        }

        this.ShowTweet(response);

        long time = NanoTime.CurrentTime;
        this.RegisterTime(TweetType.Demand, time);

        this.stateManager.TweetDemandCompleted(demand, response, time);
    }

    internal void ShowCityEventTweet(CityEventProfile profile)
    {
        if (!this.playerState.IsUnlocked(Feature.Tweets))
        {
            return;
        }

        var tweet = new EventResultTweet(profile);
        this.ShowTweet(tweet);
    }


    public void ShowRankUpdateTweet(LeaderboardType type, int rank, int oldRank, int pointsDiff) 
    {
            if (!this.playerState.IsUnlocked(Feature.Tweets))
            {
                return;
            }

        var tweet = new RankChangeTweet(type, rank, oldRank, pointsDiff);
        this.ShowTweet(tweet);
        }

    public void CollectReward(ResponseTweet rewardTweet, out ResourceDictionary reward)
    {
        stateManager.TweetDemandCollect(rewardTweet, out reward);
    }

    /// <summary>
    /// Untimed demands never expire; timed ones expire once EndTime is strictly before now.
    /// </summary>
    private bool IsExpired(DemandTweet tweet)
    {
        return tweet.IsTimed && tweet.EndTime < NanoTime.CurrentTime;
    }

    private void CompleteDemand(DemandTweet tweet, bool isSuccessful)
    {
        // Hiding first frees a slot, so the response tweet can take it.
        this.HideTweet(tweet);
        this.ShowResponseTweet(tweet, isSuccessful);
    }

    /// <summary>
    /// Keeps the configured character if it is a known CharacterProfile id; otherwise picks a
    /// random known one.
    /// </summary>
    private int FindCharacter(int dataCharacter)
    {
        for (int i=0; i<availableCharacters.Length; i++)
        {
            if (availableCharacters[i] == dataCharacter)
            {
                return dataCharacter;
            }
        }

        return RandomCharacter;
    }

    private int RandomCharacter
    {
        get { return Utility.Random(availableCharacters); }
    }

    /// <summary>
    /// Returns null when no contract is available, which callers treat as "no demand".
    /// </summary>
    private EventData GenerateEventOfType(GameEvent type) {
        EventData eventData = EventData.Create(type);
        List<ContractProfile> profiles = GameState.Instance.LevelState.GetAllAvailableContracts();
        if (profiles.Count > 0) {
            eventData.Add("profileId", Utility.Random<ContractProfile>(profiles).ProfileId);
            return eventData;
        }return null;
    }

    # region Generators

    private ResourceDictionary GenerateReward(BaseTweet tweet)
    {
        ResourceDictionary reward;
        reward = ResourceDictionary.Create();
        // Random.value lies in [0, 1]; with tweetRewardChance 0.25 about one in four positive
        // responses get one token collectible, and an empty reward is returned otherwise.
        if (Random.value <= Parameters.Instance.FloatForKey("tweetRewardChance", 0))
        {
            reward.SetCollectibleAmount(GameProfile.Instance.GetCollectiblesWithTags("token").Random().ProfileId, 1);
        }

        return reward;
    }

    # endregion

    /// <summary>
    /// Checks both the shown tweets and the queue, so a queued build reward also counts.
    /// </summary>
    public bool BuildingHasTweet(BuildingState state)
    {
        foreach (BaseTweet tweet in ActiveTweets)
        {
            BuildRewardTweet reward = tweet as BuildRewardTweet;
            if (reward != null)
            {
                if (reward.ProfileId == state.ProfileId)
                {
                    return true;
                }
            }
        }
            
        foreach (BaseTweet tweet in tweetQueue)
        {
            BuildRewardTweet reward = tweet as BuildRewardTweet;
            if (reward != null)
            {
                if (reward.ProfileId == state.ProfileId)
                {
                    return true;
                }
            }
        }

        return false;
    }

    #region IEventListener

    public List<EventSubscription> GetSubscriptions()
    {
        var subs = new List<EventSubscription>
        {
            EventSubscription.Create(GameEvent.ContractStarted, ContractStarted)
        };
        return subs;
    }

    private void ContractStarted(EventData data)
    {
        DemandCompleted(data.Type, data.Get<int>("profileId"));
    }

    /// <summary>
    /// A demand completes when it listens for this event type and its parameter equals the event's
    /// profileId or is 0. Example: parameter 0 matches any started contract, parameter 12 only
    /// profileId 12.
    /// </summary>
    private void DemandCompleted(GameEvent type, int param)
    {
        List<DemandTweet> expiredTweets = new List<DemandTweet>();
        foreach (BaseTweet tweet in state.ActiveTweets)
        {
            if (tweet.IsDemand)
            {
                DemandTweet demand = tweet as DemandTweet;
                if (demand.ListenedEvent == type)
                {
                    if (demand.EventParameter == param || demand.EventParameter == 0)
                    {
                        expiredTweets.Add(demand);
                    }
                }
            }
        }

        foreach (DemandTweet tweet in expiredTweets)
        {
            this.CompleteDemand(tweet, true);
        }
    }

    #endregion

    private static NanoLog logger = NanoLog.CreateLogger("TweetManager", new UnityEngine.Color(0.19f, 0.93f, 1.0f));
    private void Log(string str)
    {
        TweetManager.logger.I(str);
    }

    private void Log(string str, params object[] args)
    {
        TweetManager.logger.I(str, args);
    }
}
