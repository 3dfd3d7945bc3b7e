/*
 * Configuration asset listing every authored tweet, loaded from "Config/TweetConfiguration"
 * through the Assets helper. Split sorts that list into non-serialized working lists by tweet
 * type. It must run after loading, and again whenever Tweets changes, before those lists are read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TweetConfiguration : ScriptableObject
{
	public List<TweetData> Tweets;

	[NonSerialized] // logic list
	public List<TweetData> CasualTweets = new List<TweetData>();

	[NonSerialized] // logic list
	public List<TweetData> DemandTweets = new List<TweetData>();

	[NonSerialized] // logic list
	public List<TweetData> ResponseTweets = new List<TweetData>();

	[NonSerialized] // logic list
	public List<TweetData> RandomNotificationTweets = new List<TweetData>();

	[NonSerialized] // logic list
	public List<TweetData> SpecificNotificationTweets = new List<TweetData>();

	private static string PATH = "Assets/Resources/Config/TweetConfiguration.asset";

	public static TweetConfiguration Load()
	{
		return Assets.Load<TweetConfiguration>("Config/TweetConfiguration", null);
	}

	/// <summary>
	/// Clearing first lets Split run repeatedly without duplicates, and a null Tweets leaves all
	/// five lists empty. Any type other than Casual, Demand or Response is treated as a
	/// notification. An ActionType of GameEvent.None sends it to the random list, and any other
	/// event sends it to the specific list.
	/// </summary>
	public void Split()
	{
		CasualTweets.Clear();
		DemandTweets.Clear();
		ResponseTweets.Clear();
		RandomNotificationTweets.Clear();
		SpecificNotificationTweets.Clear();

		if(Tweets == null)
			return;

		foreach(TweetData tweetData in Tweets)
		{
			if(tweetData.Type == TweetType.Casual)
				CasualTweets.Add(tweetData);
			else if(tweetData.Type == TweetType.Demand)
				DemandTweets.Add(tweetData);
			else if(tweetData.Type == TweetType.Response)
				ResponseTweets.Add(tweetData);
			else if(tweetData.ActionType == GameEvent.None)            
				RandomNotificationTweets.Add(tweetData);
            else
                SpecificNotificationTweets.Add(tweetData);
		}
	}
}
