/*
 * Base class for market tabs: Init hands in the game state and market manager before calling
 * OnInit, Show activates the tab and raises its tutorial before OnShow, and Hide deactivates it
 * before OnHide.
 */
using UnityEngine;
public abstract class CollectibleMenuTab : BaseUIElement
{
	protected GameState state;

	protected IMarketManager manager;

	protected virtual Feature FeatureTutorial
	{
		get
		{
			return Feature.None;
		}
	}

	public virtual bool IsOpenable
	{
		get
		{
			return true;
		}
	}

	public void Init(GameState _state, IMarketManager _manager)
	{
		state = _state;
		manager = _manager;
		OnInit();
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		TriggerTutorial(FeatureTutorial);
		OnShow();
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
		OnHide();
	}

	protected virtual void OnInit()
	{
	}

	protected virtual void OnShow()
	{
	}

	protected virtual void OnHide()
	{
	}

	protected void TriggerTutorial(Feature feature)
	{
		// Only a value other than zero raises the event.
		if (feature != 0)
		{
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial).Add("feature", feature));
		}
	}
}
