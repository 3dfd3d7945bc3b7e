/*
 * Plays the mayor plane's arrival animation when the game starts. The handler reads the game state
 * from the event and picks the "Arrival" trigger for a first session or "Arrived" for later ones.
 * OnDestroy unsubscribes only if the event never came.
 */
using System;
using UnityEngine;

public class MayorPlaneController : PlaneController
{
	protected override string LandingSound {
		get {
			return "mycity_first_gamestart";
		}
	}

	private EventSubscription gameStartSub;


	[SerializeField]
	private Animator mayorPlaneAnimator;


	protected void Awake()
	{
		gameStartSub = EventSubscription.Create(GameEvent.GameStarted, OnGameStarted);
		EventManager.Instance.Subscribe(gameStartSub);
	}

	protected void OnGameStarted(EventData data)
	{
		// Clearing the field tells OnDestroy there is nothing left to unsubscribe.
		gameStartSub = null;

		GameState gameState = data.Get<GameState>("gameState");
		PlayArrivalAnimation(gameState.UserState.NumOfSessions);
	}

	protected void PlayArrivalAnimation(int numOfSessions)
	{
		if (numOfSessions <= 1) {
			mayorPlaneAnimator.SetTrigger("Arrival");
		} else {
			mayorPlaneAnimator.SetTrigger("Arrived");
		}
	}

	protected void OnDestroy()
	{
		if (gameStartSub != null) {
			EventManager.Instance.Unsubscribe(gameStartSub);
		}
	}
}
