using UnityEngine;

public class BackButtonListener : MonoBehaviour
{
	// Basic delegate and event to listen and dispatch events globally on a global android back button press
	public delegate void BackButtonTappedHandler();
	/// <summary>
	/// Static, so subscribers must unsubscribe or they stay referenced after being destroyed.
	/// </summary>
	public static event BackButtonTappedHandler BackButtonTapped;

	private static BackButtonListener instance;

	private double lastTimeTapped;

	public static double LastTimeTapped
	{
		get
		{
			// Throws if no listener has run Awake yet.
			return instance.lastTimeTapped;
		}
	}

	public static double TimeSinceLastTap
	{
		get
		{
			return ELVIVEX.Time.CurrentTimeServer - instance.lastTimeTapped;
		}
	}

	private void Awake()
	{
		if (instance != null)
		{
			// Destroys only this component, not its GameObject, so a duplicate listener never
			// handles the key.
			Destroy(this);
		}
		else
		{
			instance = this;
		}
	}

	private void Update()
	{
		// 27 is the keycode for escape/back button
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (BackButtonTapped != null)
			{
				BackButtonTapped();
			}

			// The tap time is recorded after the handlers run, so handlers reading
			// TimeSinceLastTap see the previous tap.
			lastTimeTapped = ELVIVEX.Time.CurrentTimeServer;
		}
	}

}
