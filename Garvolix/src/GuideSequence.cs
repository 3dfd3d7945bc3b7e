using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class of the sequences of steps which make up the tutorial.
/// Normally does not need to be overriten.
/// </summary>
public class GuideSequence : IGuideAction, IDecodable, IGuideActionListener
{
	/// <summary>
	/// The guide actions in this sequence.
	/// </summary>
	protected List<Pair<IGuideAction, GuideParameters>> actions;
	
	/// <summary>
	/// The action which will be notified.
	/// </summary>
	protected IGuideActionListener parent;
	
	/// <summary>
	/// The enumerator used to traverse the actions list.
	/// </summary>
	protected List<Pair<IGuideAction, GuideParameters>>.Enumerator enumerator;
	
	/// <summary>
	/// The general parameters of the step.
	/// </summary>
	protected GuideParameters parameters;
	
	/// <summary>
	/// Signal whether or not to finish this sequence prematurely.
	/// </summary>
	protected bool readyForCompletion;
	
	/// <summary>
	/// The optional attributes associated with the sequence.
	/// </summary>
	public GuideMeta Meta;
	
	private static NanoLog logger = NanoLog.CreateLogger("GuideSequence", new Color(0.65f, 0.41f, 0.47f), true);
	
	/// <summary>
	/// Defualt constructor used by the Decoder.
	/// </summary>
	public GuideSequence()
	{
	}
	
	/// <summary>
	/// Constructor with initialization values.
	/// </summary>
	/// <param name='_name'>
	/// The name of this sqeuence.
	/// </param>
	/// <param name='_actions'>
	/// All the actions within the sequence.
	/// </param>
	public GuideSequence(string _name, List<Pair<IGuideAction, GuideParameters>> _actions)
	{
		Name = _name;
		actions = _actions;
	}
	
	/// <summary>
	/// The name of the step sequence.
	/// </summary>
	public string Name{get;set;}
	
	/// <summary>
	/// The currently running step
	/// </summary>
	public IGuideAction CurrentAction
	{
		get { return enumerator.Current.Key; }
	}
	
	/// <summary>
	/// Start the sequence executing actions in turn.
	/// Normally should not need to be overriten.
	/// </summary>
	public virtual bool Activate(IGuideActionListener _parent, GuideParameters _parameters, int checkpoint = 0)
	{
		parent = _parent;
		parameters = _parameters;
		// Restarts traversal from the beginning on every activation.
		enumerator = actions.GetEnumerator();
		
		if (checkpoint > 0)
		{
			// Advance to the specified checkpoint.
			foreach (var _action in actions)
			{
				// Moves the enumerator in step with the foreach; when the matching checkpoint is
				// found it sits on that step, and the activation loop resumes with the step after
				// it. With no match it ends past the last step.
				enumerator.MoveNext();
				
				if (_action.Key.Name == "Checkpoint")
				{
					// A checkpoint step without an id reads as -1, which never matches a positive
					// checkpoint.
					int guideCheckpointId = _action.Value.GetInt("checkpointId", -1);
					if (checkpoint == guideCheckpointId)
					{
						break;
					}
				}
			}
		}
		
		return ActivationLoop(true);
	}
	
	/// <summary>
	/// Executes the actions while they make progress.
	/// If an action has no internal progression, it means it must return false when activated (recursion check).
	/// Normally should not need to be overriden.
	/// </summary>
	protected bool ActivationLoop(bool initial = false, int checkpoint = 0)
	{
		bool delegated = true;
		// Runs steps back to back while each completes synchronously; a false result stops here
		// until that step calls ActionCompleted.
		while (delegated && enumerator.MoveNext())
		{
			delegated = TriggerNextStep(checkpoint);
		}
		
		// The initial call returns its result to the parent instead of finishing, so a sequence
		// that completes at once is not reported twice.
		if (delegated == true && initial == false)
		{
			Finish(this);
		}
		
		return delegated;
	}
	
	/// <summary>
	/// Handle the completion of an action from below.
	/// Normally should not need to be overriden.
	/// </summary>
	public void ActionCompleted(IGuideAction action, bool endPrematurely = false)
	{
		// If the action needs to be completed, finalize it.
		if (endPrematurely || readyForCompletion)
		{
			// Early completion or a deferred request skips the remaining steps.
			Finish(action, endPrematurely);
		}
		else
		{
			// Activate the next sequence.
			ActivationLoop();
		}
	}
	
	/// <summary>
	/// Finish up the ActionCompleted routine.
	/// </summary>
	protected virtual void Finish(IGuideAction sender, bool endPrematurely = false)
	{
		parent.ActionCompleted(sender, endPrematurely);
	}
	
	
		/// <summary>
	/// Populates itself with values from the specified decoder.
	/// </summary>
	/// <param name='coder'>
	/// The Decoder class.
	/// </param>
	public bool Decode(IDecoder coder)
	{
		string _name;
		coder.Get("name", out _name, "Action");
		Name = _name;
		
		// First please decode Meta.
		Meta = new GuideMeta();
		// Meta is decoded before the actions so it is set even if action parsing logs warnings.
		coder.Get<GuideMeta>("meta", ref Meta);
		
		// Decode the sequence here.
		actions = new List<Pair<IGuideAction, GuideParameters>>();
		IDecoder actionDecoder;
		coder.Get("actions", out actionDecoder);
		ParseActions(ref actions, actionDecoder);
		
		return true;
	}
	
	/// <summary>
	/// Call the internal action decoder for additional steps (conditionals, substitutes, etc.)
	/// </summary>
	/// <param name="listToAddTo">The list to add the parsed action to.</param>
	protected void ParseActions(ref List<Pair<IGuideAction, GuideParameters>> listToAddTo, IDecoder actionDecoder)
	{
		// Decode all the actions in the actionDecoder
		for (int i = 0; i < actionDecoder.Count; i++)
		{
			string innerActionKey;
			actionDecoder.GetKey(i, out innerActionKey);
			
			if (innerActionKey.Equals("if", StringComparison.InvariantCultureIgnoreCase))
			{
				GuideConditional conditional = new GuideConditional();
				IDecoder conditionalDecoder;
				actionDecoder.Get(i, out conditionalDecoder);
				
				if (conditionalDecoder != null)
				{
					conditional.Decode(conditionalDecoder);
					// Conditionals and substitutes take the sequence parameters, which are still
					// null during Decode, so they start with an empty set.
					listToAddTo.Add(new Pair<IGuideAction, GuideParameters>(conditional, GuideParameters.Create().Load(parameters)));
				}
				else
				{
					logger.W("Invalid conditions in sequence {0}.", Name);
				}
			}
			else if (innerActionKey.Equals("substitute", StringComparison.InvariantCultureIgnoreCase))
			{
				GuideSubstitute substitute = new GuideSubstitute();
				IDecoder substituteDecoder;
				actionDecoder.Get(i, out substituteDecoder);
				
				if (substituteDecoder != null)
				{
					substitute.Decode(substituteDecoder);
					listToAddTo.Add(new Pair<IGuideAction, GuideParameters>(substitute, GuideParameters.Create().Load(parameters)));
				}
				else
				{
					logger.W("Invalid substitute in sequence {0}.", Name);
				}
			}
			// If not, get it from the database
			else
			{
				// Named steps are shared instances from the manager; TriggerNextStep copies them
				// so activations do not share state.
				IGuideAction innerAction = GuideManager.Instance.Get(innerActionKey);
				if (innerAction != null)
				{
					IDecoder subActionDecoder;
					actionDecoder.Get(i, out subActionDecoder);
					listToAddTo.Add(new Pair<IGuideAction, GuideParameters>(innerAction, GuideParameters.Create().Load(subActionDecoder)));
				}
				else
				{
					logger.W("Action with name {0} in sequence {1} doesn't exist.", innerActionKey, Name);
				}
			}
		}
	}
	
	/// <summary>
	/// Provide an instance of another guide action with the same parameters (deep copy).
	/// Normally should not need to be overriten.
	/// </summary>
	public virtual IGuideAction Copy ()
	{
		// The action list and Meta are shared with the copy, not duplicated.
		return new GuideSequence(Name, actions){Meta = Meta};
	}
	
	/// <summary>
	/// Triggers the next step from the list in sequence.
	/// </summary>
	private bool TriggerNextStep(int checkpoint = 0)
	{
		// Step parameters take precedence over the sequence parameters, and the call id is carried
		// into every step.
		return enumerator.Current.Key.Copy().Activate(this, GuideParameters.Create(parameters.UniqueGuideCallID).Load(enumerator.Current.Value).Load(parameters), checkpoint);
	}
}
