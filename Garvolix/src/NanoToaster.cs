/*
 * Shows short messages through a native Android Java toaster when it reports that toasts can be
 * shown, and otherwise through the in-game ToastPopup. The Java class is created once and kept in
 * a static field.
 */
using UnityEngine;
using UnityEngine.UI;

#region NanoToaster
	public class NanoToaster
	{
		private ToastPopup popup; //Check out ToastPopup.cs for more information
		private string Message;
		private static AndroidJavaClass toasterClass;	//The native Java class for toasts

		#region Cast's duration enum to double for ease of use
		/// <summary>
		/// Short is 2 seconds and Long is 3.5; any other value gives 0.
		/// </summary>
		public static double DurationInSeconds(ToastDuration duration)
		{
			double seconds = 0;
			switch (duration)
			{
				case ToastDuration.Short:
					seconds = 2;
					break;
				case ToastDuration.Long:
					seconds = 3.5;
					break;
			}
			return seconds;
		}
		#endregion

		#region Creates a toast for the user to see
		/// <summary>
		/// The availability check runs on every call, so native and popup toasts can alternate if
		/// the Java side's answer changes.
		/// </summary>
		public static void MakeAToast(string message, ToastDuration duration)
		{
			if (CanNativeToastsBeShown())
			{
				CheckToasterExistence();
				// The Java side receives the enum's integer value.
				toasterClass.CallStatic("ShowToast", message, (int)duration);
			}
			else
			{
				ToastPopup toast = ToastPopup.Create(message, duration);
				toast.ShowToast();
			}
		}
		#endregion
		#region Checks if any toast is showing
		public static bool IsToastShown()
		{
			if (CanNativeToastsBeShown())
			{
				CheckToasterExistence();
				return toasterClass.CallStatic<bool>("IsToastShown");
			}
			return ToastPopup.IsToastShown();
		}
		#endregion
		#region Checks if a toast with a certain message is showing
		/// <summary>
		/// Matches by exact message on whichever side, native or popup, is in use.
		/// </summary>
		public static bool IsToastShown(string filterMessage)
		{
			if (CanNativeToastsBeShown())
			{
				CheckToasterExistence();
				return toasterClass.CallStatic<bool>("IsToastShown", filterMessage);
			}
			return ToastPopup.IsToastShown(filterMessage);
		}
		#endregion
		#region Cheks if native toaster is available
		/// <summary>
		/// This loads the Java class only on Android, where any caller of MakeAToast or IsToastShown
		/// touches the Android bridge first.
		/// </summary>
		public static bool CanNativeToastsBeShown()
		{
			// Other platforms return before any Java class is touched, so the popup path is used
			// there.
			if (Application.platform != RuntimePlatform.Android)
			{
				return false;
			}
			CheckToasterExistence();
			return toasterClass.CallStatic<bool>("CanToastsBeShown");
		}
		#endregion
		#region Checks if the java class is instanciated
		static void CheckToasterExistence()
		{
			if (toasterClass == null)
			{
				toasterClass = new AndroidJavaClass ("org.garvolix.unitytoaster.Toaster");
			}
		}
		#endregion
	}
#endregion
