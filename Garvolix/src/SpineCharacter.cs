/*
 * Drives one Spine UI character. Each public Animation method first resets the voice AudioSource.
 * It then hands the SkeletonGraphic and that source to the serialized SpineAnimationData, which
 * plays the clip. ShutUp fades the voice out under a fixed tween id, and ResetAudio kills that
 * tween and restores full volume, so starting any animation cancels a pending fade. The voice
 * source is registered with SoundManager on Awake and unregistered on OnDestroy, both only when it
 * is assigned and GameController.Instance exists.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SkeletonGraphic))]
public class SpineCharacter : MonoBehaviour
{
    /// <summary>
    /// Restricted in the Inspector to 70000–70999; SpineCharacterSwitcher names instances after
    /// this value and finds them by that name.
    /// </summary>
    [Range(70000, 70999)]
    public int CharacterID;
    /// <summary>
    /// Added to the switcher's y position when this character becomes current.
    /// </summary>
    public float VerticalOffset;
    public SkeletonGraphic Graphic;

    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private SpineAnimationData animationData;

    /// <summary>
    /// Id under which ShutUp registers its fade so ResetAudio can cancel it with DOTween.Kill; the
    /// value is the same for every instance.
    /// </summary>
    private readonly string TWEEN_ID = "89tj98fw4k09g";

    #region UNITY

    private void Awake()
    {
        // Overwrites any Inspector assignment with the required SkeletonGraphic on this object.
        Graphic = GetComponent<SkeletonGraphic>();

        if (audioSource != null && GameController.Instance != null)
        {
            SoundManager.Instance.RegisterVoiceSource(audioSource);
        }
    }

    #endregion

    #region

    public void RunAnimation(string triggerName, bool loop = false)
    {
        ResetAudio();
        animationData.PlayByName(triggerName, Graphic, audioSource, loop);
    }

    public void AnimationIdle(bool loop = false)
    {
        ResetAudio();
        animationData.PlayIdle(Graphic, audioSource, loop);
    }

    public void AnimationHello(bool loop = false)
    {
        ResetAudio();
        animationData.PlayHello(Graphic, audioSource, loop);
    }

    public void AnimationQuestCompleted(bool loop = false)
    {
        ResetAudio();
        animationData.PlayQuestCompleted(Graphic, audioSource, loop);
    }

    public void AnimationTalk(bool loop = false)
    {
        ResetAudio();
        animationData.PlayTalk(Graphic, audioSource, loop);
    }

    public void AnimationDressUp(bool loop = false)
    {
        ResetAudio();
        animationData.PlayDressUp(Graphic, audioSource, loop);
    }

    #endregion

    #region

    private void OnDestroy()
    {
        if (audioSource != null && GameController.Instance != null)
        {
            SoundManager.Instance.UnregisterSource(audioSource);
        }
    }

    #endregion

    #region

    /// <summary>
    /// Runs before each animation: killing the fade before it completes keeps its OnComplete
    /// (StopPlaying) from cutting off the new clip. Volume goes back to 1 because a partial fade
    /// may have lowered it.
    /// </summary>
    private void ResetAudio()
    {
        audioSource.volume = 1;

        DOTween.Kill(TWEEN_ID);
    }

    public void ShutUp()
    {
        // Fades volume to 0 over 0.2 s, then StopPlaying stops the clip; the id lets ResetAudio
        // abort the fade.
        audioSource.DOFade(0, 0.2f).OnComplete(StopPlaying).SetId(TWEEN_ID);
    }

    private void StopPlaying()
    {
        audioSource.Stop();
        // Restores volume so the next clip is not silent.
        audioSource.volume = 1;
    }

    #endregion
}
