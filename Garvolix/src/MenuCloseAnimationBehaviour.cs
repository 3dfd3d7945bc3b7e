using UnityEngine;

/// <summary>
/// Sits on the close animation state of a menu's animator: when the animation is over the menu is
/// closed (destroyed, or deactivated for a hide). A menu whose animator has none closes at once.
/// </summary>
public class MenuCloseAnimationBehaviour : StateMachineBehaviour {
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		BaseMenu menu = animator.GetComponent<BaseMenu>();
		if (menu != null) {
			menu.DestroySelf();
		}
	}
}
