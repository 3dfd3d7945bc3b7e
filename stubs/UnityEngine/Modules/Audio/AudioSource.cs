// Stands in for Unity's AudioSource, AudioClip, AudioSettings and AudioListener: playback state kept (no sound is made).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		AudioClip() { }

		/// <summary>A silent clip of the given length.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}

		public float length { get; internal set; }
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get { return 48000; } }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_Volume = 1f;
		float m_Time;

		public AudioClip clip { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		/// <summary>Kept between 0 and 1, as Unity does.</summary>
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool mute { get; set; }
		public bool loop { get; set; }

		/// <summary>The play position in seconds, within the clip.</summary>
		public float time {
			get { return m_Time; }
			set { m_Time = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
		}

		public void Play() { m_Playing = true; m_Paused = false; }
		public void PlayDelayed(float delay) { Play(); }
		public void Stop() { m_Playing = false; m_Paused = false; m_Time = 0f; }
		public void Pause() { if (m_Playing) m_Paused = true; }
		public void UnPause() { m_Paused = false; }

		/// <summary>A one-shot sound does not change the source's own clip or state.</summary>
		public void PlayOneShot(AudioClip clip) { }
	}

	public sealed class AudioListener : Behaviour
	{
		static float s_Volume = 1f;

		public static float volume { get { return s_Volume; } set { s_Volume = value; } }
		public static bool pause { get; set; }
	}
}
