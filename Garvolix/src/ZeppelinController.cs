/*
 * Shows a zeppelin over the city that flies in along one path and then cruises in a loop, and
 * opens the commercial menu when tapped. It appears only while the player is eligible: past a
 * new-user wait and a minimum level, past a cooldown since the last ad, and not visiting. It
 * starts hidden at scale zero; the intro-finished event parents it into the level, and ad events
 * record the ad time, and both then call Reset. Reset kills the path tweens and restores the start
 * pose, then either shows the zeppelin and starts the paths or keeps it hidden and starts a
 * coroutine that rechecks every 60 seconds before calling Reset again.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ZeppelinController : LevelObjectController
{
	private NanoLog logger = NanoLog.CreateLogger(string.Empty, Color.magenta);

	private IEnumerator ticker;

	/// <summary>
	/// Start pose captured in Awake; ResetPosition returns here before each flight.
	/// </summary>
	private Vector3 originalPosition;
	private Quaternion originalRotation;

	/// <summary>
	/// True while the ticker coroutine is waiting for eligibility.
	/// </summary>
	[SerializeField]
	private bool _debugTickerActive = false;
	/// <summary>
	/// Starts at 0, so until the first ad the cooldown is measured from time 0.
	/// </summary>
	private double lastAdViewedTime;
	private bool adProvidersScanned = false;
    /// <summary>
    /// Filled once by ScanAdProviders.
    /// </summary>
    private IAdAvailabilityStatusProvider[] adProviders;

    /// <summary>
    /// Ends at the point where pathCityCruise starts, so the looping cruise picks up where the
    /// fly-in stops.
    /// </summary>
    public readonly Vector3[] pathFlyIntoCity = new Vector3[]
	{
		new Vector3(0.09639740f, 24.00000000f, -80.67833000f),
		new Vector3(-1.57317000f, 22.00000000f, -51.03274000f),
		new Vector3(-1.56818400f, 20.00000000f, -17.88494000f),
		new Vector3(-19.90587000f, 17.50000000f, 20.81660000f),
		new Vector3(-0.40000000f, 17.50000000f, 48.40000000f),
		new Vector3(11.80000000f, 17.50000000f, 48.40000000f),
		new Vector3(24.10000000f, 17.50000000f, 48.40000000f),
		new Vector3(33.70000000f, 17.50000000f, 48.40000000f),
		new Vector3(39.10000000f, 17.50000000f, 48.40000000f),
		new Vector3(48.30585000f, 17.50000000f, 44.94484000f),
		new Vector3(56.03044000f, 17.50000000f, 31.18652000f),
		new Vector3(53.12837000f, 17.50000000f, 13.42773000f),
		new Vector3(35.32899000f, 17.50000000f, 5.11523400f),
		new Vector3(-6.86931800f, 17.50000000f, 5.24756800f),
		new Vector3(-19.90587000f, 17.50000000f, 20.81660000f),
		new Vector3(-0.40000000f, 17.50000000f, 48.40000000f),
		new Vector3(11.80000000f, 17.50000000f, 48.40000000f),
		new Vector3(24.10000000f, 17.50000000f, 48.40000000f)
	};

	public readonly Vector3[] pathCityCruise = new Vector3[]
	{
		new Vector3(24.10000000f, 17.50000000f, 48.40000000f),
		new Vector3(33.70000000f, 17.50000000f, 48.40000000f),
		new Vector3(39.10000000f, 17.50000000f, 48.40000000f),
		new Vector3(48.30585000f, 17.50000000f, 44.94484000f),
		new Vector3(56.03044000f, 17.50000000f, 31.18652000f),
		new Vector3(53.12837000f, 17.50000000f, 13.42773000f),
		new Vector3(35.32899000f, 17.50000000f, 5.11523400f),
		new Vector3(-6.86931800f, 17.50000000f, 5.24756800f),
		new Vector3(-19.90587000f, 17.50000000f, 20.81660000f),
		new Vector3(-0.40000000f, 17.50000000f, 48.40000000f),
		new Vector3(11.80000000f, 17.50000000f, 48.40000000f)
	};

	/// <summary>
	/// Ids let ResetPosition kill both path tweens by name.
	/// </summary>
	private readonly string pathFlyIntoCityTweenId = "pathFlyIntoCityID";
	private readonly string pathCruiseOverCityTweenId = "pathCruiseOverCityID";

	private void Awake()
    {
		logger.SetSender(this);

        originalPosition = this.transform.position;
        originalRotation = this.transform.rotation;

		_debugTickerActive = false;

        ToggleVisible(false);
		AddSubscriptions();
	}

	private bool CheckVisibilityCriteria()
	{
		ScanAdProviders();

		bool mandatoryRequirements = this.CheckMandatoryRequirements();

        bool hasFyberVideo = false;
        // OR over providers: one non-null provider with a ready ad is enough.
        foreach(var adProvider in this.adProviders)
        {
            hasFyberVideo |=
                adProvider != null &&
                adProvider.IsAdReady(AdType.RewardedVideo | AdType.Game);
        }

        bool isPayer = true;

        bool finalResult = mandatoryRequirements && isPayer && hasFyberVideo;

		return finalResult;
	}

	/// <summary>
	/// All three must hold; OnTap and the ticker use this without the ad-readiness check.
	/// </summary>
	private bool CheckMandatoryRequirements()
    {
		return
            this.IsNewUserReadyForThis (GameState.Instance.PlayerState.Level, NanoTime.CurrentTime) &&
            this.HasCooldownExpired (NanoTime.CurrentTime) &&
            !GameController.Instance.VisitManager.IsVisiting;
	}

	private bool IsPayer()
	{
        return
            GameState.Instance.UserState.LTV > 0.0f;
	}

	private void ScanAdProviders()
	{
		if (this.adProvidersScanned)
        {
			return;
		}
        this.adProviders = new IAdAvailabilityStatusProvider[] {
            GameController.Instance.AppOnBoardController,
            GameController.Instance.FyberController
        };

        adProvidersScanned = true;
	}

	/// <summary>
	/// Strictly greater. Example: cooldown 600 and last ad at 1000 gives true only after 1600.
	/// </summary>
	private bool HasCooldownExpired(double currentTime)
	{
        return (currentTime - this.lastAdViewedTime > Parameters.Instance.FyberVideoAdViewCooldown());
	}

	/// <summary>
	/// Needs more than the new-user cooldown since first start, and a level at or above the
	/// minimum.
	/// </summary>
	private bool IsNewUserReadyForThis(int playerLevel, double currentTime)
	{
		long firstStartTime = GameState.Instance.UserState.FirstGameStartTime;
        return (
            (currentTime - firstStartTime > Parameters.Instance.NewUserFyberVideoCooldown()) &&
			!(playerLevel < Parameters.Instance.MinimumLevelForFyberVideos()));
    }

    private void ToggleVisible(bool isVisible)
	{
		// Hides by scaling to zero rather than deactivating, so the GameObject stays active and
		// its coroutines can run.
		this.transform.localScale = Vector3.one * (isVisible ? 1 : 0);
	}

    private void AddSubscriptions()
    {
        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, this.OnGameStarted), false);
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.AOBPresentationBegan, this.OnAdStarted), false);
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.AdStarted, this.OnAdStarted), false);
	}

    private void AddToLevel()
    {
        // Collects every child collider so taps on the zeppelin's parts register.
        this.Colliders = new List<Collider>();
        foreach (Collider col in this.GetComponentsInChildren<Collider>())
        {
            this.Colliders.Add(col);
        }

        // worldPositionStays false keeps the local transform values under the level.
        this.transform.SetParent(LevelController.Instance.transform, false);
    }

	private void OnAdStarted(EventData data)
	{
		this.lastAdViewedTime = NanoTime.CurrentTime;
		this.Reset();
	}

	private void OnGameStarted(EventData data)
    {
	    this.AddToLevel();
	    this.Reset();
    }

    private void StartTicker()
	{
		// The enumerator is stored so StopTicker can stop this exact coroutine.
		this.ticker = this.Ticker();
		this.StartCoroutine(this.ticker);
	}

	private void StopTicker()
	{
		if (this.ticker != null)
		{
			this.StopCoroutine(this.ticker);
		}
	}

	/// <summary>
	/// Polls every 60 seconds until eligible, then hands off to Reset, which shows the zeppelin.
	/// </summary>
	private IEnumerator Ticker()
	{
		this._debugTickerActive = true;
		while (!CheckMandatoryRequirements())
		{
			yield return new WaitForSeconds(60);
		}
		this._debugTickerActive = false;
		this.Reset();
	}

    private void SetupPaths()
    {
		ResetPosition();

		// 100 seconds at constant speed; on completion the cruise path takes over.
		this.transform.DOPath(
			path: this.pathFlyIntoCity,
			duration: 100.0f,
			pathType: PathType.CatmullRom,
			pathMode: PathMode.Full3D,
			resolution: 10
		).SetLookAt(
			0.01f,
			this.transform.right
		).SetEase(DG.Tweening.Ease.Linear).SetOptions(
			AxisConstraint.None,
			AxisConstraint.X
		).SetId(this.pathFlyIntoCityTweenId).OnComplete(this.SetupCityCruisePath).Play();
    }

    private void SetupCityCruisePath()
    {
		// Loops forever (-1, Restart) over an 80-second closed path.
		this.transform.DOPath(
			pathCityCruise,
			duration: 80.0f,
			pathType: PathType.CatmullRom,
			pathMode: PathMode.Full3D,
			resolution: 10
		).SetLookAt(
			0.01f,
			-this.transform.right
		).SetEase(DG.Tweening.Ease.Linear).SetOptions(
			AxisConstraint.None,
			AxisConstraint.X
		).SetLoops(
			-1,
			LoopType.Restart
		).SetOptions(
			true,
			AxisConstraint.None,
			AxisConstraint.None
		).SetId(this.pathCruiseOverCityTweenId).Play();
    }

    private void Reset()
	{
		// Stopping the ticker first keeps a second coroutine from running alongside the new one.
		this.StopTicker();
		ResetPosition();

        bool canShow = CheckMandatoryRequirements();
        ToggleVisible(canShow);

        if (!canShow)
		{
			this.StartTicker();
		}
		else
		{
			SetupPaths();
		}
	}

	private void ResetPosition()
	{
		this.transform.position = originalPosition;
		this.transform.rotation = originalRotation;

		DOTween.Kill(pathCruiseOverCityTweenId);
		DOTween.Kill(pathFlyIntoCityTweenId);
	}

	protected override void ReloadModel()
	{
	}

	/// <summary>
	/// Rechecks eligibility, since it may have lapsed while the zeppelin was in flight.
	/// </summary>
	public override void OnTap()
	{
        if (CheckMandatoryRequirements())
        {
            MenuManager.Instance.ShowMenu(CommercialMenu.CreateWithCaller(CommercialMenu.CallerType.Zeppelin), MenuManager.MenuDisplayMode.Single);
        }
    }
}
