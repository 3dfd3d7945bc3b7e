/*
 * Registers the sibling AudioSource with SoundManager as a sound-effect source on Start and
 * unregisters it on destroy, skipping both when either is missing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceSubscriber : MonoBehaviour
{
    [SerializeField] private AudioSource Source;
	
	void Start ()
	{
	    if (SoundManager.Instance != null && Source != null)
	    {
	        SoundManager.Instance.RegisterSFXSource(Source);
	    }
	}

    void OnDestroy()
    {
        if (SoundManager.Instance != null && Source != null)
        {
            SoundManager.Instance.UnregisterSource(Source);
        }
    }
}
