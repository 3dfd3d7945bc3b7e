using System;

public class DurationPerk : ManagerPerk
{
	public DurationPerk()
	{
	}

	protected override double DefaultValue
	{
		get { return 1f; }
	}
	
	public override void ApplyDuration(ref long duration, ManagerPerkProfile profile)
	{
		// Bonus is subtracted from 1. A bonus of 0.2 turns 10000 ms into 8000 ms. The result is
		// truncated toward zero, and a bonus above 1 makes it negative.
		duration = (long)((DefaultValue - profile.Bonus) * duration);
	}
	
	/// <summary>
	/// Each level adds LevelUpBonus to the bonus: a bonus of 0.2 with 0.05 a level at level 2 turns
	/// 10000 ms into 7000 ms.
	/// </summary>
	public override void ApplyDuration(ref long duration, int level, ManagerPerkProfile profile)
	{
		duration = (long)((DefaultValue - profile.GetBonusForLevel(level)) * duration);
	}

	public override string DisplayedBoost(int level, ManagerPerkProfile profile)
	{
		return String.Format("{0}%", (1d - DefaultValue + profile.GetBonusForLevel(level)) * 100d);
	}

	public override string DisplayedBoost(ManagerPerkProfile profile)
	{
		// Shows the bonus as a percentage, so 0.2 is shown as 20%.
		return String.Format("{0}%", (1d - DefaultValue + profile.Bonus) * 100d);
	}
}
