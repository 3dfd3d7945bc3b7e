/*
 * Lets the player collect the build reward that one building's state has generated. The tweet
 * stores only the building's object id. Decode resolves that id through the current level state,
 * so Reward, ProfileId and HasReward read live building data. If the id does not resolve to a
 * BuildingState, the `as` cast leaves state null, Action does nothing and HasReward is false.
 */
using UnityEngine;

public class BuildRewardTweet : BaseTweet
{
	public long ObjectId;

	private BuildingState state;

	public ResourceDictionary Reward { get { return state.GeneratedBuildReward; } }

	public int ProfileId { get { return state.ProfileId; } }

	public BuildRewardTweet() { }

	public BuildRewardTweet(BuildingState _state) : base(TweetType.BuildReward, _state.Profile.BuildCharacter, NanoText.TweetFormat(_state.Profile.BuildMessage, false, _state.Profile.Name), false, 5f)
	{
		this.state = _state;
		ObjectId = state.ObjectId;
	}

	public override void Action(TweetCellBase tweetCell)
	{
		if(state != null)
		{
			ResourceDictionary reward;

			// The animation plays only when collection reports success, and it shows the out
			// reward rather than GeneratedBuildReward.
			if(StateManager.Instance.CollectBuildingReward(state, out reward))
				tweetCell.PlayAnimation(reward);
		}
	}

	public override bool HasReward
	{
		get { return state!=null && (state.GeneratedBuildReward != null) && (!state.GeneratedBuildReward.IsEmpty()); }
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		coder.Add("objectId", ObjectId);
	}

	public override bool Decode(IDecoder coder)
	{
		coder.Get("objectId", out ObjectId, 0L);

		state = GameState.Instance.LevelState.GetLevelObject(ObjectId) as BuildingState;

		return base.Decode(coder);
	}
}
