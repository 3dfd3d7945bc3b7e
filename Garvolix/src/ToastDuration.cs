/// <summary>
/// How long a toast stays on screen. The values are those of the native Android toast lengths,
/// since NanoToaster passes them over as integers.
/// </summary>
public enum ToastDuration {
	Short = 0,
	Long = 1
}
