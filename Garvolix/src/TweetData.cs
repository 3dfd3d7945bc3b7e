/*
 * Serializable authoring record for one tweet. The action event is stored as a string that Unity
 * serializes, and OnAfterDeserialize parses it into ActionType, which TweetConfiguration.Split
 * reads.
 */
using UnityEngine;
using System;
using NanoUtils;

[Serializable]
public class TweetData : UnityEngine.ISerializationCallbackReceiver
{
	public TweetType Type;
	public string    Message;
	[NonSerialized]
	public GameEvent ActionType;

	[DrawAsEnum(typeof(GameEvent))]
	public string ActionTypeString;

	public int    ActionID;
	public string PositiveResponse;
	public string NegativeResponse;
	public int    Character;

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		// A null or empty string leaves ActionType untouched, which is GameEvent's default value
		// on a fresh object.
		if(ActionTypeString != null && ActionTypeString.Length > 0)
			ActionType = Utility.EnumFromString<GameEvent>(ActionTypeString, GameEvent.None);
	}
}
