/*
 * The train station menu, with its own level, experience bar, gem and storage readouts and one
 * cell per train. Initialize updates the train manager, fills the readouts, subscribes to player
 * and city change events, lays out the trains, and swaps the normal background sound for the
 * station loop. When any train cell raises the static refresh event, the other cells update their
 * contents. ExitMenu reverses the sound change and removes every handler added here.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class TrainStationMenu : BaseMenu, ILinkedMenu
{
	[SerializeField] private TrainStationTrainCell[] trains;
	[SerializeField] private Text levelLabel;
	[SerializeField] private Image xpProgress;
	[SerializeField] private Text gemsLabel;
	[SerializeField] private Text storageLabel;
	[SerializeField] private Image storageIcon;
	[SerializeField] private AudioSource menuAudio;
	[SerializeField] private Animator storageAnimator;

	private TrainStationState state;
	private GameState gs;

	public override HUDState StateOfHUD
	{
		// The regular HUD is hidden, which is why LoadFakeHUD draws level, gems and storage inside
		// the menu.
		get { return HUDState.AlwaysHide; }
	}

	public static TrainStationMenu Create()
	{
		return Load<TrainStationMenu>();
	}

	public ILinkedMenu CreateLinked()
	{
		return Load<TrainStationMenu>();
	}

	protected override void Initialize()
	{
		base.Initialize();
		gs = GameState.Instance;
		state = gs.TasksState.TrainStation;

		TrainManager.Instance.Update();
		LoadFakeHUD();

		LoadTrains();

		menuAudio.clip = SoundLoader.SoundEffect("train_station_background_loop");
		menuAudio.Play();

		SoundManager.Instance.FadeOutBackgroundForMenus();
	}

	protected override void OnOpen()
	{
		base.OnOpen();
		if (!GameController.Instance.VisitManager.IsVisiting)
		{
			GuideManager.Instance.StartFeatureTutorial(Feature.TrainRequests, "Menu");
		}
	}

	private void LoadFakeHUD()
	{
		OnGemsValueChanged();
		OnExperienceChanged();
		OnCollectiblesChanged();

		// Registers the storage icon's screen position as the sink location for collectibles while
		// this menu is open.
		MenuManager.Instance.ChangeSinkLocation(GameResource.EmptyCollectible, storageIcon.transform.position);

		gs.PlayerState.GemsChanged += OnGemsValueChanged;
		gs.PlayerState.ExperienceChanged += OnExperienceChanged;
		gs.CityState.CollectibleChanged += OnCollectiblesChanged;
	}

	private void LoadTrains()
	{
		int i = 0;
		foreach (Profile profile in GameProfile.Instance.GetAllProfiles<TrainProfile>())
		{
			// Cells whose index is at or past the number of trains in the state are left
			// uninitialized. The state lookup is keyed by profile id, while the cell index follows
			// the order of the profiles.
			if (i < state.Trains.Count)
			{
				trains[i].Init(state.Trains[profile.ProfileId], InsufficientStorage);
			}
			i++;
		}

		// This is a static event, so the handler stays registered beyond this instance until
		// ExitMenu removes it.
		TrainStationTrainCell.OnRefreshMenu += RefreshMenu;
	}

	private void RefreshMenu(TrainStationTrainCell cell)
	{
		TrainManager.Instance.Update();
		for (int i = 0; i < trains.Length; i++)
		{
			// The cell that raised the refresh is skipped; only the other cells update.
			if (i < state.Trains.Count && trains[i] != cell)
			{
				trains[i].UpdateCells();
			}
		}
	}

	private void OnGemsValueChanged(int diff = 0)
	{
		gemsLabel.text = NanoText.ToThousandsString(gs.PlayerState.Gems);
	}

	private void OnExperienceChanged(int diff = 0)
	{
		levelLabel.text = gs.PlayerState.Level.ToString();
		// Fill is current experience divided by the experience for the current level; for example,
		// 150 of 600 gives 0.25.
		xpProgress.fillAmount = (float) gs.PlayerState.Experience / Parameters.Instance.GetExperienceForLevelSingle(gs.PlayerState.Level);
	}

	private void OnCollectiblesChanged(int id = 0, int diff = 0)
	{
		var local = gs.CityState.NumberOfCollectibles();
		var limit = gs.CityState.StorageLevel.Limit;
		storageLabel.text = NanoText.ToThousandsString(local) + "/" + NanoText.ToThousandsString(limit);
		// A count at or above the limit turns the label orange-red (255, 111, 61); below the limit
		// it is white.
		storageLabel.color = local >= limit ? (Color) new Color32(255, 111, 61, 255) : Color.white;
	}

	public void OnLevelTapped()
	{
	}

	public void OnGemsTapped()
	{
		// Only the top menu reacts, so a tap while another menu covers this one opens nothing.
		if (MenuManager.Instance.TopMenu == this)
			MenuManager.Instance.ShowMenu(InAppMenu.CreateForType(InAppType.Gems), MenuManager.MenuDisplayMode.Instant);
	}

	public void OnStorageTapped()
	{
		if (MenuManager.Instance.TopMenu == this)
		{
			MenuManager.Instance.ShowMenu(StorageMenu.Create(), MenuManager.MenuDisplayMode.Instant);
			// Storage opens instantly, and this menu then exits, which runs the cleanup in
			// ExitMenu.
			ExitMenu();
		}
	}

	private void InsufficientStorage()
	{
		storageAnimator.SetTrigger("Insufficient");
	}

	public override void ExitMenu()
	{
		base.ExitMenu();

		// The loop fades out over 0.8 s instead of stopping abruptly.
		menuAudio.DOFade(0, 0.8f);
		
		SoundManager.Instance.FadeInBackgroundForMenus();
		
		MenuManager.Instance.LoadIconPositions();

		TrainStationTrainCell.OnRefreshMenu -= RefreshMenu;
		gs.PlayerState.GemsChanged -= OnGemsValueChanged;
		gs.PlayerState.ExperienceChanged -= OnExperienceChanged;
		gs.CityState.CollectibleChanged -= OnCollectiblesChanged;
	}
}
