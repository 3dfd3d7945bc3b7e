using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial hint pointing at a level object. It closes on a matching game event (SubscribeTo),
/// when the tutorial step cleans up unless "stayOnScreen" was set, or by Close.
/// </summary>
public class GuideBillboard : AbstractTutorialBillboard {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected LevelObjectController targetObject;
	private Vector3 extraOffset;

	public bool StayOnScreen;

	public override int ZOffset { get { return -11000; } }

	/// <summary>
	/// Reads "offset" (added to the object's top, default none) and "stayOnScreen" (default false)
	/// from the parameters.
	/// </summary>
	public static GuideBillboard Create(LevelObjectController levelObject, GuideParameters parameters) {
		GuideBillboard billboard = Load<GuideBillboard>();
		Vector2 offset = parameters.Get("offset", Vector2.zero);

		billboard.targetObject = levelObject;
		billboard.extraOffset = new Vector3(offset.x, offset.y, 0);
		billboard.StayOnScreen = parameters.Get("stayOnScreen", false);
		billboard.TrackedObject = levelObject.gameObject;
		billboard.Offset = levelObject.GetTopPosition() + billboard.extraOffset;

		return billboard;
	}

	public void SubscribeTo(GameEvent ge, GuideParameters parameters) {
		EventManager.Instance.Subscribe(EventSubscription.Create(ge, delegate (EventData data) {
			EventTriggered(data, parameters);
		}), oneOff: true);
	}

	/// <summary>
	/// Closes only when every parameter except "event" equals the event's value (ints compared as
	/// doubles); a key the event lacks counts as a match.
	/// </summary>
	private void EventTriggered(EventData data, GuideParameters parameters) {
		if (this == null) {
			return;
		}

		foreach (KeyValuePair<string, object> item in parameters.Dictionary) {
			if (item.Key == "event") {
				continue;
			}

			object eventValue = data.Get<object>(item.Key);
			object expectedValue = item.Value;
			if (eventValue is int) {
				eventValue = System.Convert.ToDouble(eventValue);
			}
			if (expectedValue is int) {
				expectedValue = System.Convert.ToDouble(expectedValue);
			}
			if (eventValue != null && !expectedValue.Equals(eventValue)) {
				return;
			}
		}

		Close();
	}

	public void CloseIfShouldntStayOnScreen() {
		if (!StayOnScreen) {
			Close();
		}
	}

	public override void Close() {
		if (!IsClosing) {
			base.Close();
		}
	}

	/// <summary>
	/// A tap on the hint is a tap on the object.
	/// </summary>
	private void Start() {
		pin.onClick.AddListener(OnClick);
	}

	public void OnClick() {
		if (targetObject != null) {
			targetObject.OnTap();
		}
	}

	public override void RefreshOffset() {
		Offset = targetObject.GetTopPosition() + extraOffset;
	}
}
