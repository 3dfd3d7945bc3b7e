/*
 * Plays a named Spine animation once on a SkeletonAnimation or a SkeletonGraphic, optionally with
 * a voice clip after a delay. Both public overloads call the private Play, and only the graphic
 * overload resets the pose first. In loop mode each completion replays the animation; otherwise
 * the idle animation is queued after it.
 */
using NanoUtils;
using Spine.Unity;
using UnityEngine;

[System.Serializable]
public class SpineAnimation {
	[SerializeField] public string animationName;
	[SerializeField] private float voiceDelay;
	[SerializeField] private bool loopVoice;
	[SerializeField] private AudioClip[] voiceLines;

	public void Play(SkeletonAnimation skeletonAnimation, AudioSource audioSource, string idleName, bool loop = false) {
		Play(skeletonAnimation.Skeleton, skeletonAnimation.AnimationState, audioSource, idleName, false, loop);
	}

	public void Play(SkeletonGraphic graphic, AudioSource audioSource, string idleName, bool loop = false) {
		Play(graphic.Skeleton, graphic.AnimationState, audioSource, idleName, true, loop);
	}

	private void Play(Spine.Skeleton skeleton, Spine.AnimationState animationState, AudioSource audioSource, string idleName, bool resetPose, bool loop = false) {
		var animation = skeleton.Data.FindAnimation(animationName);
		// If the name is not in the skeleton data, nothing plays, including the voice.
		if (animation != null) {
			animationState.ClearTracks(); // spine animations don't work well if you don't clear the track first

			if (resetPose) {
				skeleton.SetToSetupPose(false);
			}

			animationState.SetAnimation(0, animation, false);
			skeleton.UpdateWorldTransform();

			if (loop) {
				animationState.ClearEndHandlers(); // remove previous delegates
				// Each completion reruns this Play with the same arguments; if loopVoice is false,
				// the null source skips the voice on repeats.
				animationState.Complete += (state, trackIndex, loopCount) => Play(skeleton, animationState, loopVoice ? audioSource : null, idleName, resetPose, loop);
			} else {
				animationState.ClearEndHandlers(); // remove previous delegates
				// Queued on track 0 with zero delay, so the looping idle follows the one-shot
				// animation.
				animationState.AddAnimation(0, idleName, true, 0);
			}

			if (audioSource != null && voiceLines != null && voiceLines.Length > 0) {
				audioSource.clip = voiceLines.Random();
				audioSource.PlayDelayed(voiceDelay);
			}
		}
	}
}
