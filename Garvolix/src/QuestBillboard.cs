using Quests;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Quest marker over the level object a running quest is linked to; a tap opens that quest.
/// </summary>
public class QuestBillboard : BillboardBaseMenu {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected LevelObjectController targetObject;
	protected ActiveQuestData quest;

	public ActiveQuestData Quest { get { return quest; } }

	public static QuestBillboard CreateWithQuest(LevelObjectController levelObject, ActiveQuestData quest) {
		QuestBillboard billboard = Load<QuestBillboard>();
		billboard.TrackedObject = levelObject.gameObject;
		billboard.Offset = levelObject.GetTopPosition();
		billboard.targetObject = levelObject;
		billboard.quest = quest;

		return billboard;
	}

	private void Start() {
		pin.onClick.AddListener(OnClick);
	}

	public void OnClick() {
		SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin", false, 0f, false);
		MenuManager.Instance.BillboardManager.ClearTooltip();
		QuestManager.Instance.QuestButtonClicked(quest);
	}

	public override void RefreshOffset() {
		Offset = targetObject.GetTopPosition();
	}
}
