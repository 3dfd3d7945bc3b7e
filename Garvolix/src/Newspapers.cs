/*
 * Spawns a newspaper front page on the floating menu layer, plays its sound and starts its closing
 * on a timer. Touches are allowed again after tapEnabledAfterSeconds. Exit blocks touches and sets
 * the animator's ShouldClose flag, and Destroy runs the stored callback before removing the
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Newspapers : MonoBehaviour {
	[SerializeField]
	private Image frontPage;
	[SerializeField]
	private Animator animator;
	
	private Action onDestroy;

	[SerializeField]
	private float exitSeconds = 3f;
	[SerializeField]
	private float tapEnabledAfterSeconds = 0.5f;

	public static Newspapers Create(int profileId) {
		Newspapers prefab = UnityEngine.Object.Instantiate<Newspapers>(Assets.Load<Newspapers>("Prefabs/Newspapers", null));

		prefab.frontPage.sprite = IconUtility.Newspaper(profileId);

		prefab.transform.SetParent(MenuManager.Instance.FloatingLayer, false);

		return prefab;

	}

	protected void Start() {
		SoundManager.Instance.PlaySoundEffect("mycity_sfx_anim_newspaper", false, 0f, false);

		// Invoke finds these methods by name, so renaming Exit or EnableTap silently stops the
		// timers.
		Invoke("Exit", exitSeconds);

		Invoke("EnableTap", tapEnabledAfterSeconds);
	}

	protected void EnableTap() {
		MenuManager.Instance.AllowAllTouches();

		return;
	}
	
	public void Exit() {
		MenuManager.Instance.BlockAllTouches();
		animator.SetBool("ShouldClose", true);
	}

	public Newspapers SetOnDestroy(Action onDestroy) {
		this.onDestroy = onDestroy;

		return this;
	}

	public void Destroy() {
		if(this.onDestroy != null) {
			this.onDestroy();
		}
		
		Destroy(this.gameObject);

		return;
	}

	public static bool Exists(int profileId) {
		return (IconUtility.Newspaper(profileId) != null);
	}
}
