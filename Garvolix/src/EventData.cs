/*
 * Carries an event's type, optional sender and named parameters; Add chains calls, and the typed
 * Get overloads return default(T) or the fallback when a key is missing or its value is not a T.
 */
using System.Collections.Generic;

public class EventData {

	public GameEvent Type;
	public object Sender;
	private readonly Dictionary<string, object> parameterDictionary = new Dictionary<string, object>();

	public EventData() {}

	public static EventData Create(GameEvent type, object sender = null) {
		return new EventData {
			Type = type,
			Sender = sender
		};
	}

	public EventData Add(string key, object value) {
		// Dictionary.Add throws if the key was already added to this event.
		parameterDictionary.Add(key, value);
		return this;
	}

	public T Get<T>(string key) {
		object value;
		parameterDictionary.TryGetValue(key, out value);

		if (value is T) {
			return (T) value;
		}

		return default(T);
	}

	public T Get<T>(string key, T fallback) {
		object value;
		parameterDictionary.TryGetValue(key, out value);

		if (value is T) {
			return (T) value;
		}

		return fallback;
	}

	public object Get(string key) {
		object value = null;
		parameterDictionary.TryGetValue(key, out value);
		return value;
	}
}
