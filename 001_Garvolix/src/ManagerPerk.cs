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
	/// Gets the graphical boost, in percentage of the current manager perk.
	/// </summary>
	/// <param name="profile">Manager perk profile</param>
	/// <returns>Boost in string format.</returns>
	public abstract String DisplayedBoost(ManagerPerkProfile profile);
}
