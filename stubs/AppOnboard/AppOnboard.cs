// Stand-in for the AppOnboard SDK's AppOnboard class (global namespace): the presentation
// callbacks as public delegate fields. No presentation is ever available here, so they are never
// raised.
using System;

public class AppOnboard
{
	public Action OnExperienceBegan;
	public Action<bool, bool> OnExperienceCompleted;
}
