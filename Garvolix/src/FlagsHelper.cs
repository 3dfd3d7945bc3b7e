using System;

/// <summary>
/// Tests on [Flags] enums without boxing casts at the call site.
/// </summary>
public static class FlagsHelper
{
	/// <summary>
	/// True when every bit of flag is set in mask. A None (0) flag is always set.
	/// </summary>
	public static bool IsSet<T>(T mask, T flag) where T : struct
	{
		long maskValue = Convert.ToInt64(mask);
		long flagValue = Convert.ToInt64(flag);
		return (maskValue & flagValue) == flagValue;
	}
}
