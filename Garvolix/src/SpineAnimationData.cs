/*
 * Asset holding a character's five Spine animations and playing them on a world SkeletonAnimation
 * or a UI SkeletonGraphic. PlayByName compares a name with each entry's animationName in a fixed
 * order and calls the matching Play method, logging when none match. Each Play method forwards to
 * that entry's SpineAnimation.Play with the target, the audio source, IdleAnimation's name and the
 * loop flag.
 */
using Spine.Unity;
using UnityEngine;

public class SpineAnimationData : ScriptableObject
{
    public SpineAnimation IdleAnimation, HelloAnimation, QuestCompletedAnimation, TalkAnimation, DressUpAnimation;

    /// <summary>
    /// Entries are checked in the order idle, hello, quest completed, talk, dress up, so the
    /// earlier entry wins when two share a name. Every entry up to the match is read, so all of
    /// them must be assigned.
    /// </summary>
    public void PlayByName(string name, SkeletonAnimation skeletonAnimation, AudioSource audioSource, bool loop = false)
    {
        if (name == IdleAnimation.animationName)
        {
            PlayIdle(skeletonAnimation, audioSource, loop);
        }
        else if (name == HelloAnimation.animationName)
        {
            PlayHello(skeletonAnimation, audioSource, loop);
        }
        else if (name == QuestCompletedAnimation.animationName)
        {
            PlayQuestCompleted(skeletonAnimation, audioSource, loop);
        }
        else if (name == TalkAnimation.animationName)
        {
            PlayTalk(skeletonAnimation, audioSource, loop);
        }
        else if (name == DressUpAnimation.animationName)
        {
            PlayDressUp(skeletonAnimation, audioSource, loop);
        }
        else
        {
            // An unknown name only logs a message and plays nothing.
            Debug.Log("Animation with the name " + name + " not defined on this character.");
        }
    }

    /// <summary>
    /// Same lookup and order as the SkeletonAnimation overload, for UI graphics.
    /// </summary>
    public void PlayByName(string name, SkeletonGraphic graphic, AudioSource audioSource, bool loop = false)
    {
        if (name == IdleAnimation.animationName)
        {
            PlayIdle(graphic, audioSource, loop);
        }
        else if (name == HelloAnimation.animationName)
        {
            PlayHello(graphic, audioSource, loop);
        }
        else if (name == QuestCompletedAnimation.animationName)
        {
            PlayQuestCompleted(graphic, audioSource, loop);
        }
        else if (name == TalkAnimation.animationName)
        {
            PlayTalk(graphic, audioSource, loop);
        }
        else if (name == DressUpAnimation.animationName)
        {
            PlayDressUp(graphic, audioSource, loop);
        }
        else
        {
            Debug.Log("Animation with the name " + name + " not defined on this character.");
        }
    }

    #region Misc
    public void PlayIdle(SkeletonAnimation skeletonAnimation, AudioSource audioSource, bool loop = false)
    {
        // Idle passes its own name as the fourth argument; every other entry passes this same idle
        // name, not its own.
        IdleAnimation.Play(skeletonAnimation, audioSource, IdleAnimation.animationName, loop);
    }

    /// <summary>
    /// The SkeletonGraphic overloads differ from the SkeletonAnimation ones only in the target
    /// handed to Play.
    /// </summary>
    public void PlayIdle(SkeletonGraphic graphic, AudioSource audioSource, bool loop = false)
    {
        IdleAnimation.Play(graphic, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayHello(SkeletonAnimation skeletonAnimation, AudioSource audioSource, bool loop = false)
    {
        HelloAnimation.Play(skeletonAnimation, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayHello(SkeletonGraphic graphic, AudioSource audioSource, bool loop = false)
    {
        HelloAnimation.Play(graphic, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayQuestCompleted(SkeletonAnimation skeletonAnimation, AudioSource audioSource, bool loop = false)
    {
        QuestCompletedAnimation.Play(skeletonAnimation, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayQuestCompleted(SkeletonGraphic graphic, AudioSource audioSource, bool loop = false)
    {
        QuestCompletedAnimation.Play(graphic, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayTalk(SkeletonAnimation skeletonAnimation, AudioSource audioSource, bool loop = false)
    {
        TalkAnimation.Play(skeletonAnimation, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayTalk(SkeletonGraphic graphic, AudioSource audioSource, bool loop = false)
    {
        TalkAnimation.Play(graphic, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayDressUp(SkeletonAnimation skeletonAnimation, AudioSource audioSource, bool loop = false)
    {
        DressUpAnimation.Play(skeletonAnimation, audioSource, IdleAnimation.animationName, loop);
    }

    public void PlayDressUp(SkeletonGraphic graphic, AudioSource audioSource, bool loop = false)
    {
        DressUpAnimation.Play(graphic, audioSource, IdleAnimation.animationName, loop);
    }
    #endregion
}
