/*
 * Holds a city event: its summary, requirements, type and an ordered list of branches, each with
 * text, tweet data, a cost and a reward. Decode reads these fields and builds one CityEventBranch
 * per entry of "branches", numbered by position. The character shown for the event is the decoded
 * assigner when that is non-zero. Otherwise it is looked up from live game state on every access,
 * so it can change once the linked business unlocks its manager.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

[Serializable]
public class CityEventProfile : Profile
{
	public CityEventProfile() : base() { }

	public string Summary { get; private set; }
	public int LinkedBuilding { get; private set; }
	public ConditionDictionary Requirements { get; private set; }
	public CityEventType Type { get; private set; }
	public List<CityEventBranch> Branches { get; private set; }

	private int assigner = 0;
	public int Assigner {
		get {
			// With no decoded assigner the result is not cached: the first business placed with
			// the LinkedBuilding profile id supplies its manager once that manager is unlocked,
			// else the secretary character is used.
			if(assigner == 0) {
				var businesses = GameState.Instance.LevelState.GetAllLevelObjectsWithProfileId<BusinessBuildingState>(LinkedBuilding);

				if(businesses.Count > 0 && businesses[0].IsManagerUnlocked) {
					return businesses[0].Profile.ManagerId;
				}

				return CharacterConfiguration.Instance.SecretaryCharacter;
			}
			return assigner;
		}
	}


	public int TweetCharacter(int branch) {
		// A branch's own tweet character wins when the index is in range and the value is
		// non-zero; otherwise the event's Assigner is used.
		if(branch < Branches.Count && Branches[branch].TweetCharacter != 0) {
			return Branches[branch].TweetCharacter;
		}
		return Assigner;
	}

	public CityEventBranch BranchA
	{
		get { return Branches.Count > 0 ? Branches[0] : null; }
	}

	public CityEventBranch BranchB
	{
		get { return Branches.Count > 1 ? Branches[1] : null; }
	}

	public override bool Decode(IDecoder coder)
	{
		bool success= true;

		string summary;
		success &= coder.Get("summary", out summary, string.Empty);
		Summary = summary;

		int assigner;
		success &= coder.Get("assigner", out assigner, 0);
		this.assigner = assigner;

		// The assigner local is reused here for the linked building id, which defaults to -1 when
		// absent.
		success &= coder.Get("building", out assigner, -1);
		LinkedBuilding = assigner;

		var requirements = new ConditionDictionary();
		coder.Get<ConditionDictionary>("requirements", ref requirements);
		Requirements = requirements;

		string type;
		success &= coder.Get("eventType", out type, string.Empty);
		Type = type.EnumFromString(CityEventType.Trade);

		IDecoder branches;
		coder.Get("branches", out branches);

		if(branches != null) {
			Branches = new List<CityEventBranch>();
			for(int i = 0; i < branches.Count; i++)
			{
				var branch = new CityEventBranch(i);
				branches.Get<CityEventBranch>(i, ref branch);
				Branches.Add(branch);
			}
		}

		return base.Decode(coder) && success;
	}
}

public class CityEventBranch : IDecodable
{
	public int Number { get; private set; }

	public string Text { get; private set; }
	public string TweetMessage { get; private set; }
	public int TweetCharacter { get; private set; }

	public string ButtonText { get; private set; }

	public DirectCostGenerator Cost { get; private set; }

	public CityEventRewardGenerator Reward { get; private set; }

	public CityEventBranch() {
	}

	public CityEventBranch(int number) {
		Number = number;
	}

	public bool Decode(IDecoder coder)
	{
		string text;
		int character;
		ResourceInfo resourceInfo = null;

		coder.Get("text", out text, string.Empty);
		Text = text;

		coder.Get("buttonText", out text, string.Empty);
		ButtonText = text;

		coder.Get("tweetMessage", out text, "");
		TweetMessage = text;

		coder.Get("tweetCharacter", out character, 0);
		TweetCharacter = character;

		coder.Get<ResourceInfo>("cost", ref resourceInfo);
		Cost = new DirectCostGenerator(resourceInfo);

		// Starts the reward read from null so the cost's info is not carried over into the reward.
		resourceInfo = null;
		coder.Get<ResourceInfo>("reward", ref resourceInfo);
		Reward = new CityEventRewardGenerator(resourceInfo);

		return true;
	}
}
