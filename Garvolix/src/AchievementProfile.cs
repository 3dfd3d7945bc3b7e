using System.Collections.Generic;

/// <summary>
/// Profile of an achievement: the steps (levels) the player goes through, in order.
/// </summary>
public class AchievementProfile : Profile
{
	public AchievementProfile() : base() { }

	/// <summary>
	/// Steps of the achievement; AchievementData.Level indexes into it.
	/// </summary>
	public List<AchievementStep> Levels { get; protected set; }

	/// <summary>
	/// An achievement without "levels" has no steps, and fails the decode.
	/// </summary>
	public override bool Decode(IDecoder coder)
	{
		List<AchievementStep> levels;
		bool success = coder.Get("levels", out levels);
		Levels = levels ?? new List<AchievementStep>();

		return base.Decode(coder) && success;
	}
}
