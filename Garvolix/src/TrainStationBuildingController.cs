/*
 * Controls the train station that is part of the static city layout. InitWithMeshNode keeps
 * references to the task, player and station state, and collects the trains and the "ruined" and
 * "gift" children of the mesh. Until TrainRequests is unlocked, the station listens only for the
 * unlock event; once unlocked, SetupSubs adds the train-order events. Those events set each
 * train's "InStation" animator bool. On enable, trains are placed from their saved state if the
 * station has opened.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainStationBuildingController : StaticCityBuildingController, IEventListener
{
	private TasksState tasksState;
	private PlayerState playerState;
	private TrainStationState trainStationState;

	private TrainController[] trains;
	private GameObject ruined;
	private Animator[] constructionAnimators;
	private GameObject gift;
	private TrainStationBillboard billboard;
	
	private readonly List<EventSubscription> subscriptions = new List<EventSubscription>();


	public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
	{
		base.InitWithMeshNode(meshObject, profileId, gameState);
		tasksState = gameState.TasksState;
		playerState = gameState.PlayerState;
		trainStationState = tasksState.TrainStation;
		
		trains = meshObject.GetComponentsInChildren<TrainController>(true);
		// transform.Find returns null for a missing child and .gameObject then throws, so the mesh
		// must contain children named "ruined" and "gift".
		ruined = meshObject.transform.Find("ruined").gameObject;
		constructionAnimators = ruined.GetComponentsInChildren<Animator>();
		foreach (var ca in constructionAnimators)
		{
			// The construction animators start disabled.
			ca.enabled = false;
		}
		gift = meshObject.transform.Find("gift").gameObject;
		trainStationState.UpdateStationState(this, false);
		InitiateForState(playerState, tasksState);
		SetupSubs();
	}

	private void SetupSubs()
	{
		// Before the feature is unlocked, only the unlock event is listened for; the train order
		// events are added once it is unlocked.
		if (!playerState.IsUnlocked(Feature.TrainRequests))
		{
			subscriptions.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, FeatureUnlocked, null));
		}
		else
		{
			subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderStarted, this.OnTrainOrderStarted, null));
			subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderCompleted, this.OnTrainOrderCompleted, null));
			subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderSpeedup, this.OnTrainOrderSpeedup, null));
			subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderStepPacked, this.OnTrainOrderStepPacked, null));
		}

		// Runs again from FeatureUnlocked after the train-order subscriptions have been added to
		// the list.
		EventManager.Instance.Subscribe(this);
	}

	public override void RefreshStaticState(GameState gameState)
	{
		// All three references are read again from the given state, so the handlers that follow
		// use it.
		tasksState = gameState.TasksState;
		playerState = gameState.PlayerState;
		trainStationState = tasksState.TrainStation;
		trainStationState.UpdateStationState(this, false);
		InitiateForState(playerState, tasksState);
		base.RefreshStaticState(gameState);
	}

	public void Refresh()
	{
		InitiateForState(playerState, tasksState);
	}

	private void InitiateForState(PlayerState _playerState, TasksState _tasksState)
	{
		// Whatever the state, this shows the ruined model and hides the main mesh and the gift.
		MeshInfo.ActivateMain(false);
		ruined.SetActive(true);
		gift.SetActive(false);
	}

	private void FeatureUnlocked(EventData eventData)
	{
		// Only a TrainRequests change whose status is true switches the station to the train-order
		// events.
		if (eventData.Get<Feature>("feature") == Feature.TrainRequests && eventData.Get<bool>("status"))
		{
			InitiateForState(playerState, tasksState);
			SetupSubs();
		}
	}

	private void StartStation()
	{
		if (IsStationConstructed)
			TrackTrains();
	}

	protected override void OnEnable()
	{
		// OnEnable can run before InitWithMeshNode has set these fields, and the guards skip train
		// placement while they are still null.
		if (tasksState != null && IsStationConstructed && trainStationState != null)
		{
			TrackTrains();
		}
	}

	public List<EventSubscription> GetSubscriptions()
	{
		return subscriptions;
	}

	public override void OnDestroy()
	{
		EventManager.Instance.Unsubscribe(this);
		base.OnDestroy();
	}

	#region Handle Taps

	protected override void HandleTap()
	{
		// Every tap on the station opens the TrainRequests lock popup.
		MenuManager.Instance.ShowMenu(FeatureLockPopup.Create(Feature.TrainRequests), MenuManager.MenuDisplayMode.Single);
	}

	private void HandleTap_Ruined()
	{
		ShowPlacementDust();
		Refresh();
	}

	private void HandleTap_ReadyToOpen()
	{
		ShowOpenDust();
		ShowPlacementFireworks();
		ShowOpeningBalloons();
		Refresh();
	}

	private void HandleTap_Ready()
	{
		ShowLinkedMenu();
	}

	#endregion

	#region Helpers

	private bool IsStationConstructed
	{
		// The station counts as built only once TrainRequests is unlocked and its construction
		// state is Opened.
		get { return playerState.IsUnlocked(Feature.TrainRequests) && tasksState.TrainStation.StationState == StationConstructionState.Opened; }
	}

	private void TrackTrains()
	{
		foreach (KeyValuePair<int, TrainState> trainState in trainStationState.Trains)
		{
			// A train is shown in the station only when it is activated and CheckForReturn holds
			// at NanoTime.CurrentTime.
			TrainInStation(trainState.Key, trainState.Value.IsActivated && trainState.Value.CheckForReturn(NanoTime.CurrentTime));
		}
	}
	
	private TrainController GetTrain(int profileId)
	{
		// A linear search that returns the first train with a matching ProfileId, or null, which
		// TrainInStation then ignores.
		for (int i = 0; i < trains.Length; i++)
		{
			if (trains[i].ProfileId == profileId)
			{
				return trains[i];
			}
		}

		return null;
	}

	#endregion

	#region Train Events

	private void OnTrainOrderStarted(EventData data)
	{
		TrainInStation(data.Get<int>("profileId"), false);
	}
	
	private void OnTrainOrderCompleted(EventData data)
	{
		TrainInStation(data.Get<int>("profileId"), true);
	}

	private void OnTrainOrderSpeedup(EventData data)
	{
		TrainState train = trainStationState.Trains[data.Get<int>("profileId")];
		if (train!=null)
		{
			// A speedup also plays the arrival sound and marks it as played, then puts the train
			// in the station.
			SoundManager.Instance.PlaySoundEffect("train_arrived_notification", false, 0f, false);
			train.PlayedSound = true;
		}
		TrainInStation(data.Get<int>("profileId"), true);
	}

	private void OnTrainOrderStepPacked(EventData data)
	{
		int trainId = data.Get<int>("profileId");
		// The train leaves only when the last step is packed: with 3 steps, step 2 sends it out.
		if (data.Get<int>("step") == (trainStationState.Trains[trainId].Steps.Count-1))
		{
			TrainInStation(trainId, false);
		}
	}

	private void TrainInStation(int trainId, bool inStation)
	{
		TrainController train = GetTrain(trainId);
		if (train!=null)
		{
			train.Animator.SetBool("InStation", inStation);
		}
	}
	#endregion

}
