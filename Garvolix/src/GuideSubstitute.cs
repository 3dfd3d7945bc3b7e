/*
 * A guide sequence that also listens for one game event and ends itself early when that event
 * arrives with matching parameters, or is skipped entirely when the awaited game state already
 * holds at activation. Decode fills the action list, the event and the expected event parameters.
 * Activate checks the current state, subscribes to the event, then runs the base sequence. Finish
 * tells the parent once and drops the subscription, whether it is reached through the actions
 * running out or through the event.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public sealed class GuideSubstitute : GuideSequence
{
	#region Fields
	
	private GameEvent listenedEvent;
	private GuideParameters eventParameters;
	/// <summary>
	/// Guards Finish so the parent is told only once.
	/// </summary>
	private bool isFinished;
	
	private EventSubscription subscription;
	
	#endregion
	
	#region Constructor
	
	/// <summary>
	/// Defualt constructor used by the Decoder.
	/// </summary>
	public GuideSubstitute()
	{
	}
	
	private GuideSubstitute(string _name, List<Pair<IGuideAction, GuideParameters>> _actions, GameEvent _listenedEvent, GuideParameters _params)
		: base(_name, _actions)
	{
		listenedEvent = _listenedEvent;
		eventParameters = _params;
	}
	
	#endregion
	
	/// <summary>
	/// Start the sequence executing actions in turn.
	/// Normally should not need to be overriten.
	/// </summary>
	public override bool Activate(IGuideActionListener _parent, GuideParameters _parameters, int checkpoint)
	{
		// On a skip this returns true without subscribing, which the enclosing ActivationLoop
		// treats as a step that finished at once, so it moves straight on.
		if (CheckForImmediateCompletion())
		{
			Debug.Log("Skipping the substitute section.");
			return true;
		}
		
		subscription = EventSubscription.Create(listenedEvent, CompletedPrematurely);
		
		EventManager.Instance.Subscribe(subscription);
		
		return base.Activate(_parent, _parameters, checkpoint);
	}
	
	/// <summary>
	/// Finish up the ActionCompleted routine.
	/// </summary>
	protected override void Finish(IGuideAction sender, bool endPrematurely = false)
	{
		// Finish can be reached from both the event handler and the base sequence, so the second
		// call is ignored.
		if (!isFinished)
		{
			base.Finish(sender, endPrematurely);
			isFinished = true;
			
			EventManager.Instance.Unsubscribe(subscription);
		}
	}
	
	private void CompletedPrematurely(EventData data)
	{
		var isMeComplete = true;
		
		// Every expected parameter must equal the event's value, but a key absent from the event
		// data (inA null) does not block completion. Decoded numbers are stored as double, so
		// event ints are widened: expected 5.0 and event int 5 become 5.0 and 5.0, which are
		// equal.
		foreach (var item in eventParameters.Dictionary)
		{
			// Unboxing
			object inA, inB;
			inA = data.Get<object>(item.Key);
			inB = item.Value;
			
			// Numeric conversion
			if (inA is Int32 || inA is Int64)
			{
				inA = Convert.ToDouble(inA);
			}
			if (inB is Int32 || inB is Int64)
			{
				inB = Convert.ToDouble(inB);
			}
			
			if (inA != null 
				&& !inB.Equals(inA))
			{
				isMeComplete = false;
				break;
			}
		}
		
		if (isMeComplete)
		{
			// readyForCompletion makes the next ActionCompleted from a child end the sequence
			// instead of advancing.
			if (MenuManager.Instance.CharacterLayer.DialogueInProgress)
			{
				// We do not want to interrupt the ongoing dialogue.
				readyForCompletion = true;
			}
			else
			{
				Finish(this);
			}
		}
	}
	
	/// <summary>
	/// Check if the event in question has been completed before by any chance.
	/// </summary>
	private bool CheckForImmediateCompletion()
	{
		switch(listenedEvent)
		{
		case GameEvent.ContractFinished:
		case GameEvent.FinishedAllContracts:
			{
				// An objectId of 0 with "last" set falls back to the grid's last used object id;
				// if no contracts are found the event counts as done.
				long id = eventParameters.GetInt("objectId", 0);
				if (id == 0 && eventParameters.Get("last", false))
				{
					id = LevelController.Instance.Grid.GetLastUsedObjectId();
				}
				
				var requests = GameState.Instance.CityState.GetContracts(id);
				if (requests != null)
				{
					return !requests.IsBusy;
				}
				else
				{
					// Assume yes.
					return true;
				}
			}
		case GameEvent.ContractLeftoversCollected:
		case GameEvent.ContractSlotCollected:
		case GameEvent.CollectedAllContracts:
			{
				long id = eventParameters.GetInt("objectId", 0);
				if (id == 0 && eventParameters.Get("last", false))
				{
					id = LevelController.Instance.Grid.GetLastUsedObjectId();
				}
				
				var requests = GameState.Instance.CityState.GetContracts(id);
				if (requests != null)
				{
					// Done only when no contracts remain and the leftovers are empty.
					return requests.Count == 0 && requests.Leftovers.IsEmpty();
				}
				else
				{
					// Assume yes.
					return true;
				}
			}
		case GameEvent.BuildingReady:
		case GameEvent.BuildingUpgradeReady:
			{
				var buildings = GameState.Instance.LevelState.GetAllLevelObjectsWithProfileId<BuildingState>(
					eventParameters.GetInt("profileId", 0));
				
				// True as soon as any building with the profile has ended construction; with no
				// buildings this gives false.
				foreach(var building in buildings)
				{
					if (building != null && building.Construction != null)
					{
						if (building.Construction.Phase == ConstructionState.ConstructionPhase.Ended)
						{
							return true;
						}
					}
				}
				
				return false;
			}
		case GameEvent.BuildingFinished:
			{
				var buildings = GameState.Instance.LevelState.GetAllLevelObjectsWithProfileId<BuildingState>(
					eventParameters.GetInt("profileId", 0));
				
				// True only when every building exists and has no construction state, so an empty
				// list gives true.
				foreach(var building in buildings)
				{
					if (building == null || building.Construction != null)
					{
						return false;
					}
				}
				
				return true;
			}
		case GameEvent.PlayerVisited:
			return !GameController.Instance.VisitManager.IsVisiting;
		
		default: return false;
		}
	}
	
	public void Decode(IDecoder coder)
	{
		Name = "Substitute";
		
		actions = new List<Pair<IGuideAction, GuideParameters>>();
		IDecoder actionDecoder;
		coder.Get("actions", out actionDecoder);
		ParseActions(ref actions, actionDecoder);
		
		string eventName;
		// A missing or unknown event name yields GameEvent.None, which the immediate-completion
		// check treats as not done.
		coder.Get("listenedEvent", out eventName, GameEvent.None.ToString());
		this.listenedEvent = Utility.EnumFromString<GameEvent>(eventName, GameEvent.None);
		
		IDecoder guideParams;
		
		coder.Get("parameters", out guideParams);
		
		eventParameters = GuideParameters.Create();
		if (guideParams != null)
		{
			eventParameters.Load(guideParams);
		}
	}
	
	public override IGuideAction Copy ()
	{
		// The copy shares the action list and the event parameter objects, but starts unfinished
		// and without a subscription.
		return new GuideSubstitute(Name, actions, listenedEvent, eventParameters);
	}
}
