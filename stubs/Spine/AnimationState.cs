// Stand-in for spine-csharp's AnimationState and TrackEntry (namespace Spine), in the customised
// pre-3.5 form the game calls: a Complete event with (state, trackIndex, loopCount),
// ClearEndHandlers, SetAnimation/AddAnimation queues per track. Animations run for their
// duration and then raise Complete; a queued animation starts when the one before it ends.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class TrackEntry
	{
		public Animation Animation { get; internal set; }
		public bool Loop { get; set; }
		/// <summary>Seconds after the previous entry's start at which this one starts.</summary>
		public float Delay { get; set; }
		/// <summary>Seconds played.</summary>
		public float Time { get; set; }
		public float TimeScale { get; set; }
		internal float lastTime = -1;
		internal TrackEntry next;

		internal float EndTime {
			get { return Animation.Duration; }
		}
	}

	public class AnimationState
	{
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>Raised when an animation reaches its end (each loop for a looping one).</summary>
		public event CompleteDelegate Complete;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public SkeletonData Data { get; private set; }
		public float TimeScale { get; set; }

		public AnimationState(SkeletonData data)
		{
			Data = data;
			TimeScale = 1;
		}

		/// <summary>Removes every Complete handler.</summary>
		public void ClearEndHandlers()
		{
			Complete = null;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public void ClearTracks()
		{
			tracks.Clear();
		}

		/// <summary>Plays <paramref name="animation"/> on the track at once, dropping what was queued there.</summary>
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null) throw new ArgumentNullException("animation", "animation cannot be null.");
			TrackEntry entry = new TrackEntry { Animation = animation, Loop = loop, TimeScale = 1 };
			while (tracks.Count <= trackIndex) tracks.Add(null);
			tracks[trackIndex] = entry;
			return entry;
		}

		/// <summary>Queues an animation after the last one of the track; a delay of 0 or less counts from the end of that one.</summary>
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (animation == null) throw new ArgumentNullException("animation", "animation cannot be null.");
			TrackEntry entry = new TrackEntry { Animation = animation, Loop = loop, TimeScale = 1 };
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null) {
				while (tracks.Count <= trackIndex) tracks.Add(null);
				tracks[trackIndex] = entry;
			} else {
				while (last.next != null) last = last.next;
				last.next = entry;
			}
			if (delay <= 0) delay = last != null ? delay + last.EndTime : 0;
			entry.Delay = delay;
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, FindAnimation(animationName), loop, delay);
		}

		Animation FindAnimation(string animationName)
		{
			Animation animation = Data.FindAnimation(animationName);
			if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return animation;
		}

		/// <summary>Advances every track by <paramref name="delta"/> seconds, raising Complete and starting queued animations.</summary>
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry current = tracks[i];
				if (current == null) continue;

				float previous = current.Time;
				current.Time += delta * current.TimeScale;
				current.lastTime = previous;
				float time = current.Time, endTime = current.EndTime;

				bool completed;
				if (current.Loop) {
					completed = endTime > 0 ? Math.Floor(previous / endTime) < Math.Floor(time / endTime) : true;
				} else {
					completed = previous < endTime && time >= endTime;
				}
				if (completed) {
					int count = endTime > 0 ? (int)(time / endTime) : 1;
					if (Complete != null) Complete(this, i, count);
					// a handler may have changed the track
					if (i >= tracks.Count || tracks[i] != current) continue;
				}

				TrackEntry next = current.next;
				if (next != null) {
					if (time >= next.Delay) {
						next.Time = time - next.Delay;
						tracks[i] = next;
					}
				} else if (!current.Loop && time >= endTime) {
					tracks[i] = null;
				}
			}
		}
	}
}
