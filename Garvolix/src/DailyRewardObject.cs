/*
 * Holds one day's reward with a backup reward and a missed flag, and writes or reads them by key
 * through an encoder and decoder.
 */
using MsgPack;

public class DailyRewardObject : IMultiSerializable
{
	public ResourceDictionary Reward;

	public ResourceDictionary BackupReward;

	public int Day;

	public bool Missed;

	public int Building;

	public DailyRewardObject()
	{
	}

	public DailyRewardObject(ResourceDictionary reward, ResourceDictionary backupReward, int day) : this()
	{
		Reward = reward;
		BackupReward = backupReward;
		Day = day;
		Missed = false;
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("reward", Reward);
		coder.Add("backupReward", BackupReward);
		coder.Add("day", Day);
		coder.Add("building", Building);
		coder.Add("missed", Missed);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("reward", ref Reward);
		coder.Get("backupReward", ref BackupReward);
		// A missing "day" key decodes as 1, a missing "building" key as 0.
		coder.Get("day", out Day, 1);
		coder.Get("building", out Building, 0);
		coder.Get("missed", out Missed, fallback: false);
		// A nonzero building is moved into Reward.Buildings and reset, so a later Encode writes
		// building 0.
		if (Building != 0)
		{
			Reward.Buildings.Add(Building);
			Building = 0;
		}
		return true;
	}
}
