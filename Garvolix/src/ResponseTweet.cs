/*
 * A character's reply tweet that may carry a reward. Action asks the tweet manager to collect the
 * reward and animates what the manager returns. An empty reward is never written, and HasReward is
 * false for it either way.
 */
using UnityEngine;

public class ResponseTweet : BaseTweet
{
	public ResourceDictionary Reward { get; set; }

	public ResponseTweet() { }

	public ResponseTweet(int _characterId, string _message) : base(TweetType.Response, _characterId, _message, false, 5f) {}

	public override void Action(TweetCellBase tweetCell)
	{
		if(Reward != null)
        {
			ResourceDictionary reward;

			// The animation uses the out value from CollectReward, not Reward itself.
			TweetManager.Instance.CollectReward(this, out reward);

			tweetCell.PlayAnimation(reward);
        }
	}

	public override bool HasReward
	{
		get { return (Reward != null && !Reward.IsEmpty()); }
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		if(Reward != null && !Reward.IsEmpty())
			coder.Add("reward", Reward);
	}

	public override bool Decode(IDecoder coder)
	{
		ResourceDictionary reward = null;

		coder.Get("reward", ref reward);

        Reward = reward;

		return base.Decode(coder);
	}
}
