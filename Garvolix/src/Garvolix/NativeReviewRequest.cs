/*
 * Review-prompt calls that do nothing here: RequestReview only logs a warning, and
 * CanShowNativeReviewRequest always returns false.
 */
using UnityEngine;

namespace Garvolix
{
	public class NativeReviewRequest
	{
		public NativeReviewRequest ()
		{
		}

		public static void RequestReview()
		{
			Debug.LogWarning ("Unable to show NativeReviewRequest rating popup!");
		}

		public static bool CanShowNativeReviewRequest()
		{
			return false;
		}
	}
}
