using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A list of background music tracks the SoundManager plays one after another. The SoundManager
/// feeds it the playing track's position every frame (Update); when a track reaches its end the
/// playlist waits the delay and starts the next one through SoundManager.PlayBackgroundMusic. With
/// randomize the order is shuffled (again at every loop); with loop it starts over after the last
/// track, otherwise it stops there.
/// </summary>
public class Playlist
{
	/// <summary>
	/// A track counts as ended this close (in seconds) to its length.
	/// </summary>
	private const float END_MARGIN = 0.1f;

	private string[] tracks;
	private List<string> order;
	private int delay;
	private bool randomize;
	private bool loop;

	private int index = -1;
	private float lastTime;
	/// <summary>
	/// Set once the new track is seen playing in its first half, so the end of the track it
	/// replaces (still reported until the clip is swapped) is not taken for its own end.
	/// </summary>
	private bool started;
	private bool waiting;
	private float waitEndTime;
	private bool finished;

	/// <summary>
	/// The tracks joined by commas.
	/// </summary>
	public string Name { get; private set; }

	private Playlist()
	{
	}

	/// <summary>
	/// A playlist of the tracks, with delay seconds of silence between two tracks. It does not
	/// play until Play is called.
	/// </summary>
	public static Playlist Create(string[] tracks, int delay, bool randomize, bool loop)
	{
		Playlist playlist = new Playlist();
		playlist.tracks = tracks;
		playlist.delay = delay;
		playlist.randomize = randomize;
		playlist.loop = loop;
		playlist.Name = string.Join(",", tracks);
		playlist.order = playlist.CreateOrder();
		return playlist;
	}

	/// <summary>
	/// Starts the first track.
	/// </summary>
	public void Play()
	{
		index = -1;
		finished = false;
		waiting = false;
		PlayNext();
	}

	/// <summary>
	/// Called every frame with the playing track's position and length, in seconds. A position
	/// that jumps back (a looping clip starting over) also counts as the end of the track.
	/// </summary>
	public void Update(float time, float duration)
	{
		if (finished || index < 0) {
			return;
		}

		if (waiting) {
			if (Time.realtimeSinceStartup >= waitEndTime) {
				waiting = false;
				PlayNext();
			}
			return;
		}

		if (!started) {
			started = duration > 0f && time < duration * 0.5f;
			lastTime = time;
			return;
		}

		bool ended = time >= duration - END_MARGIN || time < lastTime;
		lastTime = time;
		if (ended) {
			waiting = true;
			waitEndTime = Time.realtimeSinceStartup + delay;
		}
	}

	public bool Contains(string track)
	{
		return System.Array.IndexOf(tracks, track) >= 0;
	}

	/// <summary>
	/// True when the playlist holds exactly these tracks in this order.
	/// </summary>
	public bool Equals(string[] otherTracks)
	{
		if (otherTracks == null || otherTracks.Length != tracks.Length) {
			return false;
		}
		for (int i = 0; i < tracks.Length; i++) {
			if (tracks[i] != otherTracks[i]) {
				return false;
			}
		}
		return true;
	}

	private void PlayNext()
	{
		index++;
		if (index >= order.Count) {
			if (!loop) {
				finished = true;
				return;
			}
			order = CreateOrder();
			index = 0;
		}

		if (order.Count == 0) {
			finished = true;
			return;
		}

		lastTime = 0f;
		started = false;
		SoundManager.Instance.PlayBackgroundMusic(order[index]);
	}

	private List<string> CreateOrder()
	{
		List<string> newOrder = new List<string>(tracks);
		if (randomize) {
			NanoUtils.Utility.Shuffle(newOrder);
		}
		return newOrder;
	}
}
