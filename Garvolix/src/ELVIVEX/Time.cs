using System;

namespace ELVIVEX
{
	/// <summary>
	/// The server clock, in seconds since the Unix epoch. Until a server reply sets it, it is the
	/// local UTC clock; once set, it goes on running from the server's value at the local pace, so
	/// the intervals ConnectionManager measures with it stay in real seconds.
	/// </summary>
	public static class Time
	{
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Server time minus local time, from the last set.
		/// </summary>
		private static double offset;

		public static double CurrentTimeServer
		{
			get
			{
				return LocalTime + offset;
			}
			set
			{
				offset = value - LocalTime;
			}
		}

		private static double LocalTime
		{
			get
			{
				return (DateTime.UtcNow - epoch).TotalSeconds;
			}
		}
	}
}
