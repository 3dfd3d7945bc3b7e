// Stands in for Unity's player loop: the host calls Step once a frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class FrameDriver
	{
		/// <summary>Raised each frame after Update, coroutines and invokes, with the scaled and unscaled delta (DOTween stand-in).</summary>
		public static event Action<float, float> TweenStep;

		sealed class PendingDestroy
		{
			public Object Target;
			public float Time;
		}

		static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (obj.m_DestroyQueued && delay <= 0f) {
				foreach (PendingDestroy p in s_PendingDestroys) {
					if (ReferenceEquals(p.Target, obj)) p.Time = Math.Min(p.Time, UnityEngine.Time.time);
				}
				return;
			}
			obj.m_DestroyQueued = true;
			PendingDestroy pd = new PendingDestroy();
			pd.Target = obj;
			pd.Time = UnityEngine.Time.time + Math.Max(0f, delay);
			s_PendingDestroys.Add(pd);
		}

		/// <summary>Runs one frame: Time, Start, Update, invokes, coroutines, tweens, LateUpdate, end of frame, deferred destroys.</summary>
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);

			List<MonoBehaviour> behaviours;
			bool started = true;
			for (int pass = 0; started && pass < 16; pass++) {
				// Behaviours made by a Start get theirs in the same frame, as in Unity.
				started = false;
				foreach (MonoBehaviour mb in Lifecycle.SceneBehaviours()) {
					if (mb.m_Destroyed || mb.m_Started || !mb.m_Awoken || !mb.m_EnableCalled) continue;
					mb.m_Started = true;
					started = true;
					Messages.Send(mb, "Start");
				}
			}
			behaviours = Lifecycle.SceneBehaviours();
			foreach (MonoBehaviour mb in behaviours) {
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnableCalled || !mb.m_GameObject.activeInHierarchy) continue;
				Messages.Send(mb, "Update");
			}
			Animator.Tick();
			Invokes.Tick();
			Coroutines.Tick(false);
			Action<float, float> tween = TweenStep;
			if (tween != null) tween(Time.deltaTime, Time.unscaledDeltaTime);
			foreach (MonoBehaviour mb in behaviours) {
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnableCalled) continue;
				Messages.Send(mb, "LateUpdate");
			}
			// Objects are destroyed after the frame's updates and before its end (WaitForEndOfFrame), as the engine does.
			RunDestroys();
			Coroutines.Tick(true);
			RunDestroys();
		}

		static void RunDestroys()
		{
			float now = Time.time;
			foreach (PendingDestroy pd in s_PendingDestroys.ToArray()) {
				if (pd.Time > now) continue;
				s_PendingDestroys.Remove(pd);
				if (!pd.Target.m_Destroyed) Lifecycle.DestroyNow(pd.Target);
			}
		}

		/// <summary>Destroys every object now and clears coroutines, invokes, loaded assets and Time, so the game can boot again.</summary>
		public static void Reset()
		{
			Lifecycle.DestroyAll();
			s_PendingDestroys.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			Resources.ClearCache();
			Time.Reset();
			DG.Tweening.TweenManager.Clear();
		}

		/// <summary>OnApplicationPause(bool) to every behaviour of the active scene objects.</summary>
		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in Lifecycle.SceneBehaviours()) {
				if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Messages.Send(mb, "OnApplicationPause", paused);
			}
		}

		/// <summary>OnApplicationQuit to every behaviour of the active scene objects; prefs are saved as on quit.</summary>
		public static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in Lifecycle.SceneBehaviours()) {
				if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Messages.Send(mb, "OnApplicationQuit");
			}
			PlayerPrefs.Save();
		}
	}

	public static class Time
	{
		static float s_Time;
		static float s_UnscaledTime;
		static float s_DeltaTime;
		static float s_UnscaledDeltaTime;
		static int s_FrameCount;
		static float s_TimeScale = 1f;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static int frameCount { get { return s_FrameCount; } }

		internal static void Advance(float dt)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_UnscaledTime += dt;
			s_DeltaTime = dt * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		internal static void Reset()
		{
			s_Time = 0f;
			s_UnscaledTime = 0f;
			s_DeltaTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_FrameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
