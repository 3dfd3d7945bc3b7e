using System.Collections.Generic;

/// <summary>
/// An object that EventManager can subscribe and unsubscribe as a whole: it hands over the list of
/// events it wants and the handlers to call for them.
/// </summary>
public interface IEventListener
{
	List<EventSubscription> GetSubscriptions();
}
