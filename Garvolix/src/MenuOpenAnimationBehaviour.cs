using UnityEngine;

/// <summary>
/// Sits on the open animation state of a menu's animator and tells the menu when the animation
/// is over. A menu whose animator has none opens at once instead.
/// </summary>
public class MenuOpenAnimationBehaviour : StateMachineBehaviour {
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		BaseMenu menu = animator.GetComponent<BaseMenu>();
		if (menu != null) {
			menu.OnOpenAnimationFinished();
		}
	}
}
