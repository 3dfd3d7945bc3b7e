/*
 * Dispatches game events to subscriptions through a lazily created singleton that keeps one list
 * per GameEvent value, ordered by ascending Priority. While CallEvent is running its loop, new
 * events are queued and subscribe or unsubscribe requests are deferred, so the list being
 * enumerated is not modified. After the loop the deferred changes are applied and the next queued
 * event is dispatched.
 */
using System;
using System.Collections.Generic;

public class EventManager {

	private static EventManager em;
	private bool iterating = false;
	private EventListenerSorter sorter = new EventListenerSorter();

	private Dictionary<GameEvent, List<EventSubscription>> subscriptions = new Dictionary<GameEvent, List<EventSubscription>>();
	private List<EventSubscription> scheduledForSubscription = new List<EventSubscription>();
	private List<EventSubscription> scheduledForUnsubscription = new List<EventSubscription>();
	private Queue<EventData> eventQueue = new Queue<EventData>();

	private class EventListenerSorter : IComparer<EventSubscription> {
		int IComparer<EventSubscription>.Compare(EventSubscription first, EventSubscription second) {
			return first.Priority.CompareTo(second.Priority);
		}
	}

	public static EventManager Instance {
		get {
			if (em == null) {
				em = new EventManager();
				em.Initialize();
			}
			return em;
		}
	}

	private void Initialize() {
		// Every enum value gets a list up front, so subscriptions[type] lookups never miss.
		foreach (GameEvent type in Enum.GetValues(typeof(GameEvent))) {
			subscriptions.Add(type, new List<EventSubscription>());
		}
	}

	public void Subscribe(IEventListener newListener) {
		foreach (EventSubscription subscription in newListener.GetSubscriptions()) {
			// Passes the subscription's own flag, since the two-argument overload overwrites
			// IsOneOff with its argument.
			Subscribe(subscription, subscription.IsOneOff);
		}
	}

	public void Unsubscribe(IEventListener newListener) {
		foreach (EventSubscription subscription in newListener.GetSubscriptions()) {
			Unsubscribe(subscription);
		}
	}

	public void Subscribe(EventSubscription subscription, bool oneOff = false) {
		subscription.IsOneOff = oneOff;
		GameEvent type = subscription.Type;
		// Contains relies on EventSubscription.Equals, so subscribing the same type and action
		// again does nothing.
		if (!subscriptions[type].Contains(subscription)) {
			if (iterating) {
				scheduledForSubscription.Add(subscription);
			}
			else {
				subscriptions[type].Add(subscription);
				// Sorting after each change keeps lower Priority values earlier; List.Sort is
				// unstable, so equal priorities have no fixed order.
				subscriptions[type].Sort(sorter);
			}
		}
	}

	public void Unsubscribe(EventSubscription subscription) {
		GameEvent type = subscription.Type;
		if (subscriptions[type].Contains(subscription)) {
			if (iterating) {
				scheduledForUnsubscription.Add(subscription);
			}
			else {
				subscriptions[type].Remove(subscription);
				subscriptions[type].Sort(sorter);
			}
		}
	}

	public void UnsubscribeAll() {
		foreach (KeyValuePair<GameEvent, List<EventSubscription>> pair in subscriptions) {
			if (iterating) {
				foreach (EventSubscription item in pair.Value) {
					scheduledForUnsubscription.Add(item);
				}
			}
			else {
				pair.Value.Clear();
			}
		}
	}

	public void CallEvent(EventData data) {
		
		if(iterating) { 
			eventQueue.Enqueue(data);
			return;
		}

		iterating = true;

		List<EventSubscription> currentList = subscriptions[data.Type];
		foreach (EventSubscription subscription in currentList) {
			// RequiredSender is compared by reference; null accepts any sender.
			if(subscription.RequiredSender != null && subscription.RequiredSender != data.Sender)
				continue;

			subscription.Action(data);
			if (subscription.IsOneOff) {
				// One-off subscriptions are removed after the loop, not inside it.
				scheduledForUnsubscription.Add(subscription);
		
			}
		}

		iterating = false;

		for (int i = 0; i < scheduledForSubscription.Count; i++) {
			Subscribe(scheduledForSubscription[i], scheduledForSubscription[i].IsOneOff);
		}
		for (int i = 0; i < scheduledForUnsubscription.Count; i++) {
			Unsubscribe(scheduledForUnsubscription[i]);
		}
		scheduledForSubscription.Clear();
		scheduledForUnsubscription.Clear();

		// Only one queued event is dequeued here; the recursive call dequeues the next when it
		// finishes, which drains the queue.
		if(eventQueue.Count > 0) {
			CallEvent(eventQueue.Dequeue());
		}
	}

	public void CallEvent(GameEvent eventType) {
		CallEvent(EventData.Create(eventType, null));
	}
}
