using System;
using System.Collections.Generic;

/// <summary>
/// The game clock, in whole seconds since the Unix epoch (UTC), and the text forms of durations.
/// The clock runs on the server time (ELVIVEX.Time, the local UTC clock until a server reply sets
/// it) shifted by the saved time offset the cheat menu adds (UserState.TimeOffset), so timers,
/// daily rewards and events all move together when the time is changed.
/// </summary>
public static class NanoTime
{
	private const int SECONDS_IN_A_MINUTE = 60;
	public const int SECONDS_IN_AN_HOUR = 60 * SECONDS_IN_A_MINUTE;
	public const int SECONDS_IN_A_DAY = 24 * SECONDS_IN_AN_HOUR;
	public const int SecondsInADay = SECONDS_IN_A_DAY;

	private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	#region Clock

	/// <summary>
	/// The game time in whole seconds: the server time plus the saved time offset. Before a game
	/// state is loaded the offset is 0.
	/// </summary>
	public static long CurrentTime {
		get { return (long)Math.Floor(CurrentTimeReal) + TimeOffset; }
	}

	/// <summary>
	/// The server time with its fraction of a second and without the saved offset. It touches no
	/// Unity API, so worker threads may read it.
	/// </summary>
	public static double CurrentTimeReal {
		get { return ELVIVEX.Time.CurrentTimeServer; }
	}

	private static int TimeOffset {
		get {
			GameController controller = GameController.Instance;
			if (controller == null || controller.GameState == null || controller.GameState.UserState == null) {
				return 0;
			}
			return controller.GameState.UserState.TimeOffset;
		}
	}

	/// <summary>
	/// The UTC date and time of a time in epoch seconds.
	/// </summary>
	public static DateTime ConvertSecondsToDateTime(long seconds)
	{
		return epoch.AddSeconds(seconds);
	}

	public static DateTime ConvertSecondsToDateTime(double seconds)
	{
		return epoch.AddSeconds(seconds);
	}

	#endregion

	#region Duration text

	/// <summary>
	/// A timer text, hours:minutes:seconds with two digits each, e.g. 3723 gives "01:02:03".
	/// Hours are not wrapped into days (a day and a half is "36:00:00"). Compact drops the hours
	/// while they are zero ("02:03"). Negative durations show as zero.
	/// </summary>
	public static string TimeToString(int seconds, bool compact = false)
	{
		if (seconds < 0) {
			seconds = 0;
		}

		int hours = seconds / SECONDS_IN_AN_HOUR;
		int minutes = (seconds % SECONDS_IN_AN_HOUR) / SECONDS_IN_A_MINUTE;
		int remainingSeconds = seconds % SECONDS_IN_A_MINUTE;

		if (compact && hours == 0) {
			return string.Format("{0:00}:{1:00}", minutes, remainingSeconds);
		}
		return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, remainingSeconds);
	}

	/// <summary>
	/// A duration in words, every unit that is not zero from days down, e.g. 93784 gives
	/// "1d 2h 3m". Seconds are left out (cut, not rounded) unless showSeconds is set or the whole
	/// duration is under a minute; zero or less is "0s".
	/// </summary>
	public static string TimeToVerboseString(int seconds, bool showSeconds = false)
	{
		return JoinUnits(seconds, showSeconds, int.MaxValue);
	}

	/// <summary>
	/// Like TimeToVerboseString with only the largest unit that is not zero and, with twoUnits,
	/// the unit below it when that is not zero: 93784 gives "1d 2h", 3600 gives "1h".
	/// </summary>
	public static string TimeToShortenedVerboseString(int seconds, bool showSeconds = false, bool twoUnits = true)
	{
		return JoinUnits(seconds, showSeconds, twoUnits ? 2 : 1);
	}

	/// <summary>
	/// Writes the non-zero units from the largest, at most maxUnits of them; the units taken are
	/// consecutive, so "1d 0h 5m" shortened to two units is "1d".
	/// </summary>
	private static string JoinUnits(int seconds, bool showSeconds, int maxUnits)
	{
		if (seconds <= 0) {
			return "0s";
		}

		int[] values = new int[] {
			seconds / SECONDS_IN_A_DAY,
			(seconds % SECONDS_IN_A_DAY) / SECONDS_IN_AN_HOUR,
			(seconds % SECONDS_IN_AN_HOUR) / SECONDS_IN_A_MINUTE,
			seconds % SECONDS_IN_A_MINUTE
		};
		string[] units = new string[] { "d", "h", "m", "s" };
		int lastUnit = (showSeconds || seconds < SECONDS_IN_A_MINUTE) ? 3 : 2;

		int first = 0;
		while (first < lastUnit && values[first] == 0) {
			first++;
		}

		List<string> parts = new List<string>();
		for (int i = first; i <= lastUnit && i - first < maxUnits; i++) {
			if (values[i] != 0) {
				parts.Add(values[i] + units[i]);
			}
		}

		return string.Join(" ", parts.ToArray());
	}

	#endregion
}
