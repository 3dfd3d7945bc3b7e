/*
 * Reports the outcome of a city event in which the player has already chosen a branch. The
 * constructor reads the event's uncollected record to fix the branch, its reward, the speaking
 * character and the branch's tweet text. Action hands collection to the event manager and then
 * animates the stored reward. Branch and Reward are persisted, and Decode does not consult the
 * uncollected record.
 */
using UnityEngine;

public class EventResultTweet : EventTweet 
{
	public int Branch { get; private set; }

	public ResourceDictionary Reward { get; set; }

	public EventResultTweet() { }

	public EventResultTweet(CityEventProfile eventProfile) : base (eventProfile)
	{
		Type = TweetType.EventResult;

		// With no uncollected record, Branch stays 0 and Reward stays null, so HasReward is false
		// and Encode writes no reward key.
		if(GameState.Instance.CityState.CityEvents.UncollectedEvents.ContainsKey(eventProfile.ProfileId))
		{
			var data = GameState.Instance.CityState.CityEvents.UncollectedEvents[eventProfile.ProfileId];
			Branch = data.ChosenBranch;
			Reward = data.RewardForBranch(data.ChosenBranch);
			CharacterID = eventProfile.TweetCharacter(Branch);

			// A chosen index at or beyond the branch count yields null, which leaves Message
			// untouched.
			var branch = (data.ChosenBranch < eventProfile.Branches.Count) ? eventProfile.Branches[data.ChosenBranch] : null;

			if(branch != null)
			{
				Message = NanoText.TweetFormat(branch.TweetMessage, false, eventProfile.Name);
			}
		}
	}

	public override void Action(TweetCellBase tweetCell)
	{
		CityEventManager.Instance.CollectEventReward(CityEvent);

		if(Reward != null)
		{
			tweetCell.PlayAnimation(Reward);
		}
	}

	public override bool HasReward
	{
		get { return (Reward != null) && (!Reward.IsEmpty()); }
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		coder.Add("branch", Branch);

		if(HasReward)
			coder.Add("reward", Reward);
	}

	public override bool Decode(IDecoder coder)
	{
		int branch; coder.Get("branch", out branch, 0); Branch = branch;

		// reward starts as null, and that is the value kept as Reward unless the decoder fills it
		// from the "reward" key.
		ResourceDictionary reward = null;

		coder.Get("reward", ref reward);

        Reward = reward;

		return base.Decode(coder);
	}
}
