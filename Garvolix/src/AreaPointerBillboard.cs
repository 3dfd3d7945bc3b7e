/*
 * Tutorial pointer that glides across a rectangle of tiles next to a building while a floor
 * indicator outlines that rectangle. Create turns the tile count into world size, fixes the start
 * and finish points of the glide and fades the indicator in. Each frame TrackObject advances a
 * timer that the intro animation callback starts, moves the billboard along a cubic ease between
 * the two points and asks the animator to disappear once the timer passes one second. The outro
 * callback resets the timer. Alpha fades out quickly while the screen is held or the hide
 * condition is true.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Billboard for pointer that indicates area for building placement.
/// </summary>
public class AreaPointerBillboard : AbstractTutorialBillboard {
	[SerializeField]
	private RectTransform indicatorPrefab = null;
	[SerializeField]
	private Animator animator = null;
	[SerializeField]
	private CanvasGroup canvasGroup = null;

	private LevelObjectController startingTarget;
	private Vector2 areaSize;

	private Vector3 startingPoint;
	private Vector3 finishPoint;

	private RectTransform indicator;
	private LevelTouchController touchController;

	private System.Func<bool> shouldHide;

	private float timer;
	private float duration = 1f;

	public override int ZOffset { get { return -11111; } }

	/// <summary>
	/// Ignores isVisible and always activates the object. Fading is done through canvasGroup.alpha
	/// in TrackObject instead.
	/// </summary>
	public override void SetVisible(bool isVisible) {
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Creates the instance of AreaPointer class.
	/// </summary>
	/// <param name="sourceBuilding">Target for which to point for.</param>
	/// <param name="areaSize">Area in number of tiles to indicate (instead of a single tile).</param>
	/// <param name="hideConditon">Condition under which the pointer fades out.</param>
	public static AreaPointerBillboard Create(LevelObjectController sourceBuilding, Vector2 areaSize, System.Func<bool> hideConditon) {
		AreaPointerBillboard billboard = Load<AreaPointerBillboard>();

		billboard.startingTarget = sourceBuilding;
		// Tiles are converted to world units, e.g. 3x2 tiles with a TileSize of (2,2) give (6,4).
		billboard.areaSize = new Vector2(areaSize.x * LevelController.Instance.Grid.TileSize.x, areaSize.y * LevelController.Instance.Grid.TileSize.y);

		billboard.startingPoint = sourceBuilding.transform.localPosition + new Vector3(1, 0, 1);
		// The finish point is the far tile of the area, e.g. 3x2 tiles of size 2 give
		// startingPoint plus (4,0,2).
		billboard.finishPoint = billboard.startingPoint + new Vector3((areaSize.x - 1) * LevelController.Instance.Grid.TileSize.x, 0, (areaSize.y - 1) * LevelController.Instance.Grid.TileSize.y);

		billboard.TrackedObject = sourceBuilding.gameObject;

		billboard.Offset = sourceBuilding.GetBottomPosition();
		billboard.touchController = LevelTouchController.Instance;

		billboard.ShowGuidedArea();
		billboard.shouldHide = hideConditon;

		return billboard;
	}

	public override bool TrackObject() {
		// The timer only runs once Animator_IntroCompleted has set it to 0.01 and stops after it
		// passes duration, which freezes the pointer at the finish point.
		if(timer > 0 && timer <= duration) {
			timer += Time.deltaTime;
		}

		if(Camera != null) {
			Vector3 viewportPos = Camera.WorldToViewportPoint(EaseMeNiceAndSlow(startingPoint, finishPoint));
			((RectTransform)transform).anchorMin = viewportPos;
			((RectTransform)transform).anchorMax = viewportPos;
		}

		// Once past one second the Disappear flag is set. Animator_OutroCompleted later clears it
		// and resets the timer.
		if(timer > 1f) {            
            animator.SetBool("Disappear", true);
        }

		// Alpha changes by 10 per second and is clamped, so a full fade in either direction takes
		// 0.1 s.
		canvasGroup.alpha += ( touchController.IsHeld || shouldHide() ? -1 : 1 ) * Time.deltaTime * 10;
		canvasGroup.alpha = Mathf.Clamp(canvasGroup.alpha, 0, 1);

		return true;
	}

	/// <summary>
	/// The indicator is instantiated without a parent, so it has to be destroyed explicitly
	/// together with the pointer.
	/// </summary>
	private void OnDestroy() {
		if(indicator != null) {
			Destroy(indicator.gameObject);
		}
	}

	public override void RefreshOffset() {
		Offset = startingTarget.GetBottomPosition();
	}

	#region GraphicInterface
	private void ShowGuidedArea() {
		if (indicator == null) {
			indicator = Instantiate(indicatorPrefab);
		}

		// With no parent, localPosition is a world position. The indicator sits at the building's
		// x and z, 0.01 above zero height.
		indicator.localPosition = new Vector3(startingTarget.transform.localPosition.x, 0.01f, startingTarget.transform.localPosition.z);
		indicator.sizeDelta = areaSize;
		// Starts transparent and tweens to full opacity over 0.2 s.
		indicator.GetComponent<CanvasGroup>().alpha = 0f;
		indicator.GetComponent<CanvasGroup>().DOFade(1, 0.2f);
	}

	private void UpdateGuidedArea() {
		indicator.sizeDelta = EaseMeNiceAndSlow(LevelController.Instance.Grid.TileSize, areaSize);
	}

	/// <summary>
	/// Cubic ease-in-out over duration. With duration 1, a timer of 0.25 gives start + 0.0625·dif,
	/// 0.5 gives start + 0.5·dif and 0.75 gives start + 0.9375·dif. Timer 0 returns start.
	/// </summary>
	private Vector3 EaseMeNiceAndSlow(Vector3 start, Vector3 end) {
		Vector3 dif = end - start;
		float t = timer;
		t /= duration / 2.0f;
		if(t < 1)
			dif = dif / 2 * t * t * t + start;
		else {
			t -= 2;
			dif = dif / 2 * ( t * t * t + 2 ) + start;
		}
		return dif;
	}
	#endregion

	#region AnimationCallbacks
	/// <summary>
	/// A value just above zero satisfies the timer &gt; 0 test in TrackObject, which starts the
	/// glide.
	/// </summary>
	public void Animator_IntroCompleted() {
		timer = 0.01f;
	}

	/// <summary>
	/// Zero stops the timer from advancing, and clearing Disappear lets the animator leave its
	/// outro.
	/// </summary>
	public void Animator_OutroCompleted() {
		timer = 0f;
		animator.SetBool("Disappear", false);
	}
	#endregion
}
