using System;
using UnityEngine;

/// <summary>
/// Base class of the primitive steps which make up the tutorial.
/// Normally should not need to be overriten.
/// </summary>
public sealed class GuidePrimitive : IGuideAction, IGuideActionListener
{
	/// <summary>
	/// Little sack 'o actions.
	/// </summary>
	private GuideMethods.GuideMethod action;
	
	/// <summary>
	/// The activator object.
	/// </summary>
	private IGuideActionListener parent;
	
	/// <summary>
	/// Defualt constructor used by the Decoder.
	/// </summary>
	public GuidePrimitive()
	{
	}
	
	/// <summary>
	/// The constructor with which do initialize with a name and a method.
	/// </summary>
	/// <param name='_name'>
	/// The Action's name.
	/// </param>
	/// <param name='_action'>
	/// The method which will be called when this action is trigered.
	/// </param>
	public GuidePrimitive(string _name, GuideMethods.GuideMethod _action)
	{
		Name = _name;
		action = _action;
	}
	
	/// <summary>
	/// The name of the action.
	/// </summary>
	public string Name{get;set;}
	
	/// <summary>
	/// Here for interfacial compatibility.
	/// </summary>
	public int CurrentStep
	{
		get 
		{ 
			return 0;	
		}
	}
	
	/// <summary>
	/// A primitive is its own current action.
	/// </summary>
	public IGuideAction CurrentAction
	{
		get
		{
			return this;
		}
	}
	
	/// <summary>
	/// Activate the specified parameters and performs the designated action.
	/// </summary>
	public bool Activate(IGuideActionListener _parent, GuideParameters parameters, int checkpoint = 0)
	{
		parent = _parent;
		
		// Logs every primitive invocation with its merged parameters for tracing tutorial flow.
		Debug.LogFormat("[<color=orange>Tutorial</color>] {0} |{1}",Name,parameters);
		
		// True means the method finished synchronously and the sequence may continue; false means
		// it will report back later through ActionCompleted.
		bool delegated = action(this, parameters);
		return delegated;
	}
	
	/// <summary>
	/// We are reporting to the parent that the action has been completed.
	/// </summary>
	public void ActionCompleted(IGuideAction action, bool endPrematurely = false)
	{
		// The inner action argument is ignored; the parent is always told this primitive finished.
		// Requires Activate to have run first so parent is set.
		parent.ActionCompleted(this, endPrematurely);
	}
	
	/// <summary>
	/// This is a primitive action, so just return a new instance of it whenever someone comes asking for a copy.
	/// </summary>
	public IGuideAction Copy ()
	{
		// A fresh wrapper per activation keeps the stored parent from being shared between runs.
		return new GuidePrimitive(Name, action);
	}
}
