/*
 * Describes one listener: which event, the action to run, an optional sender filter, an ordering
 * priority and a one-off flag; Create builds it with priority 0 unless one is given.
 */
using System;

public class EventSubscription {

	public GameEvent Type;
	public Action<EventData> Action;
	public object RequiredSender;
	public int Priority;
	public bool IsOneOff = false;

	public EventSubscription() {
		
	}

	public static EventSubscription Create(GameEvent type, Action<EventData> action, object requiredSender = null) {
		return new EventSubscription {
			Type = type, 
			Action = action, 
			RequiredSender = requiredSender, 
			Priority = 0
		};
	}

	public static EventSubscription Create(GameEvent type, Action<EventData> action, int priority, object requiredSender = null) {
		return new EventSubscription {
			Type = type, 
			Action = action, 
			RequiredSender = requiredSender, 
			Priority = priority
		};
	}

	public override bool Equals(object obj) {
		EventSubscription otherSubscription = obj as EventSubscription;
		if (otherSubscription != null) {
			// Equality uses only Type and Action, so subscriptions that differ just in priority,
			// sender or one-off flag count as the same, and EventManager ignores the second.
			return Type == otherSubscription.Type && Action == otherSubscription.Action;
		}
		return false;
	}


	public EventSubscription SetIsOneOff () {
		IsOneOff = true;
		return this;
	}

	public override int GetHashCode() {
		return 5 + Type.GetHashCode() * 7 + Action.GetHashCode() * 13;
	}
}
