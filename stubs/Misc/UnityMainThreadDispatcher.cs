// Stand-in for UnityMainThreadDispatcher (the open-source helper): a MonoBehaviour placed in the
// scene that runs actions queued from any thread on its Update, on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
	static readonly Queue<Action> executionQueue = new Queue<Action>();
	static UnityMainThreadDispatcher instance;

	public static bool Exists()
	{
		return instance != null;
	}

	public static UnityMainThreadDispatcher Instance()
	{
		if (!Exists()) throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object. Please ensure you have added it to your scene.");
		return instance;
	}

	void Awake()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public void Update()
	{
		lock (executionQueue) {
			while (executionQueue.Count > 0) executionQueue.Dequeue().Invoke();
		}
	}

	/// <summary>Starts the coroutine on the main thread at the next Update.</summary>
	public void Enqueue(IEnumerator action)
	{
		lock (executionQueue) {
			executionQueue.Enqueue(() => StartCoroutine(action));
		}
	}

	public void Enqueue(Action action)
	{
		Enqueue(ActionWrapper(action));
	}

	IEnumerator ActionWrapper(Action a)
	{
		a();
		yield return null;
	}
}
