/*
 * A tweet from the tourist manager character whose Action raises a TriggerFeatureTutorial event
 * naming the TouristDrop feature.
 */
using UnityEngine;

public class TouristDropTweet : BaseTweet
{

	public TouristDropTweet(string _message) : base(TweetType.TouristDrop, CharacterConfiguration.Instance.TouristManager, _message, false, 5f) {}

	public override void Action(TweetCellBase tweetCell)
	{
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial, null).Add("feature", Feature.TouristDrop));
	}

}
