// Stands in for Unity's UnityEngine.Audio.AudioMixer and AudioMixerGroup: exposed parameters kept in a table.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }

		/// <summary>The parameter's value; an unset parameter reads as 0 (0 dB, full volume).</summary>
		public bool GetFloat(string name, out float value) {
			if (!m_Parameters.TryGetValue(name, out value)) value = 0f;
			return true;
		}

	}

	public class AudioMixerGroup : Object
	{
		AudioMixer m_Mixer;

		/// <summary>The mixer this group belongs to; a placeholder group gets its own.</summary>
		public AudioMixer audioMixer {
			get {
				if (m_Mixer == null) m_Mixer = new AudioMixer();
				return m_Mixer;
			}
			internal set { m_Mixer = value; }
		}
	}
}
