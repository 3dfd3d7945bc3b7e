using System.Collections.Generic;
using RewardDictionary = System.Collections.Generic.Dictionary<int, ResourceInfo>;
/// <summary>
/// Daily reward gives the player some resources as a reward for coming
/// back to play each day.
/// </summary>
public class DailyRewardProfile : Profile
{
	public DailyRewardProfile() : base() { }

	/// <summary>
	/// Day a reward is intended to / may possibly be given.
	/// </summary>
	public int Day { get; protected set; }

	/// <summary>
	/// The resources given to users when they get this reward.
	/// </summary>
	public DailyRewardGenerator RewardTemplate { get; protected set; }
	/// <summary>
	/// Same as above, but for the backup reward.
	/// </summary>
	public DailyRewardGenerator BackupRewardTemplate { get; protected set; }
	

	/// <summary>
	/// The buildings that need to be unlocked for this reward to become available.
	/// </summary>
	public List<int> Buildings { get; protected set; }

	/// <summary>
	/// Extracts reward data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		bool success = base.Decode(coder);

		int day;
		coder.Get("day", out day, 0);
		Day = day;
		// Day 0, which is also the default, marks the profile as failed, so every daily reward
		// needs a nonzero day.
		success &= !(day == 0);

		ResourceInfo reward = null;
		coder.Get<ResourceInfo>("reward", ref reward);
		RewardTemplate = new DailyRewardGenerator(reward);

		ResourceInfo backupReward = null;
		coder.Get<ResourceInfo>("backupReward", ref backupReward);
		BackupRewardTemplate = new DailyRewardGenerator(backupReward);


		List<int> buildings;
		// A missing "buildings" key gives an empty list, meaning no buildings are required.
		if (coder.Get("buildings", out buildings))
		{
			Buildings = buildings;
		}
		else
		{
			Buildings = new List<int>();
		}

		return success;
	}
}
