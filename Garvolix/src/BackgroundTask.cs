using System.Threading;
using UnityEngine;

/// <summary>
/// Instanciates a thread that runs these methods in a synced way.
/// This thread can be stopped by either stopping it manually, or waiting a certain amount of seconds.
/// Both values, time limit and ticking time can be configured in the constructor.
/// </summary>
public class BackgroundTask
{
	private System.Action Method;
	
	private double startTime;
	private int milisecondsDelay = 100;
	private int secondsLimit = 30;
	
	public bool IsActive { get; private set; }
	
	private volatile Thread worker;
	
	public BackgroundTask(System.Action Method)
	{
		this.Method = Method;
	}
	
	public BackgroundTask(System.Action Method, int milisecondsDelay) : this(Method)
	{
		this.milisecondsDelay = milisecondsDelay;
	}
	
	public BackgroundTask(System.Action Method, int milisecondsDelay, int secondsLimit) : this(Method, milisecondsDelay)
	{
		this.secondsLimit = secondsLimit;
	}
	
	/// <summary>
	/// Starts the thread loop.
	/// </summary>
	public void Start()
	{
		// The start time resets even when already running, so calling Start again extends the time
		// limit of the running loop.
		startTime = NanoTime.CurrentTimeReal;
		if (!this.IsActive)
		{
			this.IsActive = true;
			// The action runs on a worker thread, so it must not touch Unity APIs that need the
			// main thread.
			Thread thread = new Thread(this.Loop);
			this.worker = thread;
			thread.Start();
			Debug.Log("[BackgroundTask] Starting background task thread.");
		}
	}
	
	/// <summary>
	/// Stops the thread loop, triggered from anywhere.
	/// </summary>
	public void Stop()
	{
		// The loop notices this only after the current call and sleep, up to one delay later.
		this.IsActive = false;
	}
	
	private void Loop()
	{
		while (this.IsActive && Thread.CurrentThread == this.worker)
		{
			// The action always runs at least once before the time limit is checked.
			this.Method();
			// secondsLimit is compared in the units of NanoTime.CurrentTimeReal.
			if (Thread.CurrentThread == this.worker && NanoTime.CurrentTimeReal - startTime >= secondsLimit)
			{
				this.IsActive = false;
			}
			Thread.Sleep(this.milisecondsDelay);
		}
		Debug.Log("[BackgroundTask] Ending background task thread.");
	}
}
