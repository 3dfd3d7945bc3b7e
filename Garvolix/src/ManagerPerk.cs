using System;

/// <summary>
/// Manager perk base class.
/// </summary>
public abstract class ManagerPerk
{
	protected ManagerPerk()
	{
	}

	/// <summary>
	/// The baseline factor that subclasses apply bonuses against.
	/// </summary>
	protected virtual double DefaultValue
	{
		get { return 0; }	
	}

	/// <summary>
	/// Applies the current manager perk's effect on duration.
	/// </summary>
	/// <param name="duration">Duration, in miliseconds, that gets changed.</param>
	public virtual void ApplyDuration(ref long duration, ManagerPerkProfile profile)
	{
	}

	/// <summary>
	/// Applies the effect of the manager perk at the given level on duration.
	/// </summary>
	/// <param name="duration">Duration, in miliseconds, that gets changed.</param>
	/// <param name="level">Level of the perk.</param>
	public virtual void ApplyDuration(ref long duration, int level, ManagerPerkProfile profile)
	{
	}

	/// <summary>
	/// Gets the graphical boost, in percentage of the current manager perk.
	/// </summary>
	/// <param name="profile">Manager perk profile</param>
	/// <returns>Boost in string format.</returns>
	public abstract String DisplayedBoost(ManagerPerkProfile profile);

	/// <summary>
	/// Gets the graphical boost, in percentage, of the manager perk at the given level.
	/// </summary>
	/// <param name="level">Level of the perk.</param>
	/// <param name="profile">Manager perk profile</param>
	/// <returns>Boost in string format.</returns>
	public abstract String DisplayedBoost(int level, ManagerPerkProfile profile);
}
