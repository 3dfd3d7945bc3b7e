using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab button that can bounce and shine to draw the eye (an upgrade is available): the bounce
/// and shine are animator states, the shine needs the shiny material on the button's image.
/// </summary>
public class BouncyShinyButton : MonoBehaviour {
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Image image;

	[SerializeField]
	private Material shinyMaterial;

	public void SetBouncyAnimation(bool isOn) {
		if (animator != null) {
			animator.SetBool("Bouncy", isOn);
		}
	}

	public void SetShinyAnimation(bool isOn) {
		if (animator != null) {
			animator.SetBool("Shiny", isOn);
		}
	}

	/// <summary>
	/// Puts the shiny material on the image, or the default one back.
	/// </summary>
	public void SetMaterialEnabled(bool isEnabled) {
		if (image != null) {
			image.material = isEnabled ? shinyMaterial : null;
		}
	}
}
