using UnityEngine;

/// <summary>
/// A looping sound source on a level object, e.g. the working sound of a business while it runs a
/// contract. It plays through an AudioSource on the same object (the one already there, else a new
/// one), which is registered with the SoundManager as an effects source, so it follows the sound
/// setting (muted while effects are off).
/// </summary>
public class LevelAudioSource : MonoBehaviour
{
	private AudioSource source;

	/// <summary>
	/// The AudioSource the sounds play through, set up on first use.
	/// </summary>
	public AudioSource Source {
		get {
			if (source == null) {
				source = GetComponent<AudioSource>();
				if (source == null) {
					source = gameObject.AddComponent<AudioSource>();
				}
				source.loop = true;
				SoundManager.Instance.RegisterSFXSource(source);
			}
			return source;
		}
	}

	/// <summary>
	/// Adds a level audio source, with its AudioSource set up and registered, to the object.
	/// </summary>
	public static LevelAudioSource CreateAndAttach(GameObject target)
	{
		LevelAudioSource levelAudioSource = target.AddComponent<LevelAudioSource>();
		levelAudioSource.source = levelAudioSource.Source;
		return levelAudioSource;
	}

	/// <summary>
	/// Loops the contract sound of that name (from the contract sounds). With randomStart the loop
	/// starts at a random point, so neighbouring buildings with the same sound do not play in step.
	/// </summary>
	public void PlayContract(string soundFile, bool randomStart = false)
	{
		AudioClip clip = SoundLoader.ContractMusic(soundFile);
		Source.clip = clip;
		Source.Play();
		if (randomStart && clip.length > 0f) {
			Source.time = UnityEngine.Random.Range(0f, clip.length);
		}
	}

	/// <summary>
	/// Stops the sound and clears the clip, so the next PlayContract starts afresh.
	/// </summary>
	public void StopPlaying()
	{
		Source.Stop();
		Source.clip = null;
	}

	private void OnDestroy()
	{
		if (source != null && GameController.Instance != null && GameController.Instance.SoundManager != null) {
			SoundManager.Instance.UnregisterSource(source);
		}
	}
}
