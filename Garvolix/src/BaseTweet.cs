/// <summary>
/// Base class for any tweet, providing basic data and abstract to implement in inherited tweets
/// </summary>
public class BaseTweet : IMultiSerializable {
    public BaseTweet() { }

    /// <summary>
    /// Hiding after 5 seconds is the default once auto-hide is turned on.
    /// </summary>
    public BaseTweet(TweetType _type, int _characterId, string _message, bool _autohide = false, float _hideTime = 5f) {
        Type = _type;
        CharacterID = _characterId;
        Message = _message;
        AutoHide = _autohide;
        HideTime = _hideTime;
    }

    //if tweet doesn't have specific id, we don't need to set this
    public long TweetId { get; set; }

    /// <summary>
    /// ID of Character that specified in profile (NPC, PLAYER, PLAYER_SPONSORED)
    /// </summary>
    public int CharacterID { get; protected set; }

    /// <summary>
    /// Main message of tweet
    /// </summary>
    public string Message { get; protected set; }

    /// <summary>
    /// Type of tweet (Demand, Response, Casual)
    /// </summary>
    public TweetType Type { get; protected set; }

    /// <summary>
    /// If is set - will be true when tweet should auto-destroy after time.
    /// </summary>
    public bool AutoHide { get; protected set; }

    /// <summary>
    /// Time after which tweet will destroy itself (used only if AutoHide is set)
    /// </summary>
    public float HideTime { get; protected set; }

    /// <summary>
    /// Customized sound effect event. Used only for casual tweet type
    /// </summary>
    public virtual string SoundEffect {
        get { return "mycity_tweet_casual"; }
    }

    /// <summary>
    /// If true, tweet will be added to tweet state (and still can be "inactive" in some cases) so it remains between next game running until it requires
    /// </summary>
    public virtual bool AddToState {
        get { return false; }
    }

    /// <summary>
    /// Finish action of tweet
    /// </summary>
    /// <param name="tweetCell"></param>
    public virtual void Action(TweetCellBase tweetCell) { }

    /// <summary>
    /// Should return true if tweet has some kind of reward
    /// </summary>
    public virtual bool HasReward {
        get { return false; }
    }

    /// <summary>
    /// Returns true when tweet requires time to spent after player press Action Button
    /// </summary>
    public virtual bool IsTimed {
        get { return false; }
    }

    /// <summary>
    /// Check whether or not its demand tweet
    /// </summary>
    public bool IsDemand {
        get { return Type == TweetType.Demand; }
    }

    /// <summary>
    /// Check whether or not its casual tweet
    /// </summary>
    public bool IsCasual {
        get { return Type == TweetType.Casual; }
    }

    /// <summary>
    /// Check whether or not its response tweet
    /// </summary>
    public bool IsResponse {
        get { return Type == TweetType.Response; }
    }

    /// <summary>
    /// Encoding this tweet
    /// </summary>
    /// <param name="coder">Encoder to use</param>
    public virtual void Encode(IEncoder coder) {
        // Only id, type, character and message are saved; auto-hide and hide time fall back to
        // defaults after a load.
        coder.Add("tweetId", TweetId);
        coder.Add("type", (int)Type);
        coder.Add("character", CharacterID);
        coder.Add("message", Message);
    }

    /// <summary>
    /// Decoding data to tweet
    /// </summary>
    /// <param name="coder">Decoder to use</param>
    /// <returns>true if success, otherwise false</returns>
    public virtual bool Decode(IDecoder coder) {
        int tweetType;
        long tweetId;
        coder.Get("tweetId", out tweetId, 0);
        TweetId = tweetId;
        coder.Get("type", out tweetType, 0);
        Type = (TweetType)tweetType;
        // The type variable is reused here to hold the character id; 70000 is the default when the
        // key is missing.
        coder.Get("character", out tweetType, 70000);
        CharacterID = tweetType;
        string tweetMessage;
        coder.Get("message", out tweetMessage, string.Empty);
        Message = tweetMessage;
        return true;
    }
}
