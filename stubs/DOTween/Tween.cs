// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): the timeline of one tween
// (delay, loops, callbacks, completion, kill) and of a sequence of nested tweens and callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
	public abstract class Tween
	{
		/// <summary>Speed multiplier of this tween.</summary>
		public float timeScale = 1f;

		internal object id;
		internal object target;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal bool autoKill = true;
		internal bool isSpeedBased;
		internal Ease easeType = Ease.OutQuad;
		internal TweenCallback onStart;
		internal TweenCallback onComplete;
		internal Sequence sequenceParent;

		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool startupDone;
		internal bool playedOnce;
		/// <summary>Time played, delay included.</summary>
		internal float elapsed;
		internal int completedLoops;
		/// <summary>Duration of one loop (for speed-based tweens, the speed until startup).</summary>
		internal float duration;
		/// <summary>Counts rewinds, so a step notices a Restart made by one of its own callbacks.</summary>
		internal int rewinds;

		/// <summary>Reads the start values.</summary>
		internal abstract void Startup();

		/// <summary>Sets the values at <paramref name="position"/> (0..duration) of one loop.</summary>
		internal abstract void ApplyAt(float position);

		/// <summary>Called when a new Restart loop begins.</summary>
		internal virtual void OnLoopRestart()
		{
		}

		internal int EffectiveLoops {
			get { return loops < 0 && sequenceParent != null ? 1 : loops; }
		}

		/// <summary>Length of the whole tween on a parent's timeline: delay and every loop.</summary>
		internal float FullDuration {
			get { return delay + duration * Math.Max(1, EffectiveLoops); }
		}

		internal bool TargetDestroyed()
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return !ReferenceEquals(o, null) && o == null;
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null) return;
			try {
				callback();
			} catch (Exception e) {
				// DOTween's safe mode: an error inside a tween callback is logged, not thrown
				UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
			}
		}

		/// <summary>Moves the tween to <paramref name="newElapsed"/> seconds after its start (delay included).</summary>
		internal void GotoElapsed(float newElapsed)
		{
			if (!active || isComplete) return;
			if (TargetDestroyed()) {
				DoKill();
				return;
			}
			elapsed = newElapsed;
			if (elapsed < delay) return;
			if (!startupDone) {
				Startup();
				startupDone = true;
				if (!active) return;
			}
			if (!playedOnce) {
				playedOnce = true;
				Fire(onStart);
				if (!active || isComplete) return;
			}
			float t = elapsed - delay;
			float d = duration;
			int totalLoops = EffectiveLoops;
			bool infinite = totalLoops < 0;
			int loopsDone = d > 0 ? (int)Math.Floor(t / d) : (infinite ? 0 : totalLoops);
			int generation = rewinds;
			if (!infinite && loopsDone >= totalLoops) {
				if (completedLoops < totalLoops - 1) {
					ApplyLoop(completedLoops, d);
					if (generation != rewinds || !active) return;
					StartLoop(totalLoops - 1);
				}
				ApplyLoop(totalLoops - 1, d);
				if (generation != rewinds || !active) return;
				completedLoops = totalLoops;
				isComplete = true;
				isPlaying = false;
				Fire(onComplete);
				if (autoKill && sequenceParent == null && !isPlaying) DoKill();
				return;
			}
			if (d <= 0) {
				ApplyLoop(0, d);
				return;
			}
			if (loopsDone > completedLoops) {
				ApplyLoop(completedLoops, d);
				if (generation != rewinds || !active) return;
				StartLoop(loopsDone);
			}
			ApplyLoop(loopsDone, t - loopsDone * d);
		}

		void StartLoop(int loop)
		{
			completedLoops = loop;
			if (loopType == LoopType.Restart) OnLoopRestart();
		}

		void ApplyLoop(int loop, float position)
		{
			if (loopType == LoopType.Yoyo && loop % 2 == 1) position = duration - position;
			ApplyAt(position);
		}

		/// <summary>Goes to the end at once, firing what is passed on the way and OnComplete.</summary>
		internal void CompleteNow()
		{
			if (!active || isComplete) return;
			int totalLoops = EffectiveLoops;
			if (!startupDone) {
				Startup();
				startupDone = true;
			}
			if (!playedOnce) {
				playedOnce = true;
				Fire(onStart);
			}
			int last = totalLoops < 0 ? completedLoops : totalLoops - 1;
			if (completedLoops < last) StartLoop(last);
			ApplyLoop(last, duration);
			completedLoops = last + 1;
			elapsed = FullDuration;
			isComplete = true;
			isPlaying = false;
			Fire(onComplete);
		}

		/// <summary>Puts the tween back at its start, values included, without callbacks.</summary>
		internal virtual void Rewind(bool includeDelay)
		{
			rewinds++;
			if (startupDone) {
				if (completedLoops > 0 && loopType == LoopType.Restart) OnLoopRestart();
				ApplyAt(0);
			}
			elapsed = includeDelay ? 0 : delay;
			completedLoops = 0;
			isComplete = false;
		}

		internal virtual void DoKill()
		{
			if (!active) return;
			active = false;
			isPlaying = false;
			if (sequenceParent == null) TweenManager.Remove(this);
		}
	}

	public abstract class Tweener : Tween
	{
		/// <summary>Changes start value, end value and duration, and rewinds the tween without pausing it.</summary>
		public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1);
	}

	public sealed class Sequence : Tween
	{
		class Item
		{
			public float time;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> items = new List<Item>();
		float lastInsertTime;
		float lastPosition = -1f;

		internal Sequence()
		{
			easeType = Ease.Linear;
		}

		internal void AddTween(float time, Tween t)
		{
			if (t.sequenceParent == null) TweenManager.Remove(t);
			t.sequenceParent = this;
			t.isPlaying = true;
			items.Add(new Item { time = time, tween = t });
			duration = Math.Max(duration, time + t.FullDuration);
			lastInsertTime = time;
		}

		internal void AddCallback(float time, TweenCallback callback)
		{
			items.Add(new Item { time = time, callback = callback });
			duration = Math.Max(duration, time);
		}

		internal void AddInterval(float interval)
		{
			duration += interval;
		}

		internal float Duration {
			get { return duration; }
		}

		internal float LastInsertTime {
			get { return lastInsertTime; }
		}

		internal override void Startup()
		{
		}

		internal override void ApplyAt(float position)
		{
			if (duration > 0 && easeType != Ease.Linear) {
				position = EaseCalc.Evaluate(easeType, position / duration) * duration;
				position = Math.Max(0f, Math.Min(duration, position));
			}
			float from = lastPosition;
			lastPosition = position;
			List<Item> ordered = items.OrderBy(i => i.time).ToList();
			int generation = rewinds;
			foreach (Item item in ordered) {
				if (!active || generation != rewinds) return;
				if (item.callback != null) {
					if (item.time <= position && (item.time > from || (from < 0 && item.time <= 0))) Fire(item.callback);
				} else if (item.time <= position && item.tween.active) {
					item.tween.GotoElapsed(position - item.time);
				}
			}
		}

		internal override void OnLoopRestart()
		{
			for (int i = items.Count - 1; i >= 0; i--) {
				Tween t = items[i].tween;
				if (t != null && t.active) t.Rewind(true);
			}
			lastPosition = -1f;
		}

		internal override void Rewind(bool includeDelay)
		{
			rewinds++;
			if (startupDone) OnLoopRestart();
			elapsed = includeDelay ? 0 : delay;
			completedLoops = 0;
			isComplete = false;
		}

		internal override void DoKill()
		{
			if (!active) return;
			base.DoKill();
			foreach (Item item in items) {
				if (item.tween != null) item.tween.DoKill();
			}
		}
	}
}
