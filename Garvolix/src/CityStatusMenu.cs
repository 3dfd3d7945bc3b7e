/*
 * Shows the city's current status, its description and one progress row for each prerequisite of
 * the next status, beside the sidebar of all statuses. Initialize loads the current profile and
 * every status profile, hands both to the sidebar, builds the central content and then clears the
 * status HUD markers.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class CityStatusMenu : BaseMenu, ILinkedMenu {

	[SerializeField]
	private CityStatusSidebar sidebar;

	[SerializeField]
	private Text statusName;

	[SerializeField]
	private Text description;

	[SerializeField]
	private RectTransform requirementHolder;

	[SerializeField]
	private ObjectMap requirementCell;

	[SerializeField]
	private GameObject nextText;

	[SerializeField]
	private GameObject finalText;

	private CityStatusProfile cityProfile;
	private List<CityStatusProfile> allStatuses;

	public override HUDState StateOfHUD {
		get {
			return HUDState.HideAll;
		}
	}
	
	public ILinkedMenu CreateLinked() {
		return Create();
	}

	public static CityStatusMenu Create() {
		CityStatusMenu menu = Load<CityStatusMenu>();

		return menu;
	}

	protected override void Initialize() {
		cityProfile = GameState.Instance.CityState.CityStatus;
		allStatuses = GameProfile.Instance.GetAllProfiles<CityStatusProfile>().Cast<CityStatusProfile>();

		ShowCharacter(CharacterConfiguration.Instance.SecretaryCharacter).AnimationHello(false);

		sidebar.Init(cityProfile, allStatuses);
		InitCentralContent();

		CityStatusManager.Instance.ClearHUD();
	}
	
	private void InitCentralContent() {
		statusName.text = cityProfile.Name;
		description.text = NanoText.Format(cityProfile.Description);

		// An UpgradeId of 0 marks the final status: the final text shows and no rows are built.
		finalText.SetActive(cityProfile.UpgradeId == 0);
		nextText.SetActive(cityProfile.UpgradeId != 0);

		if (cityProfile.UpgradeId != 0) {
			foreach (ICondition condition in cityProfile.Prerequisites) {
				ObjectMap map = Instantiate(requirementCell);
				map.transform.SetParent(requirementHolder, false);

				map.Get<Image>("Icon").sprite = Assets.Load<Sprite>(condition.ImagePath);

				// A boolean condition counts as one of one; others take their target from the
				// parameter, and progress is capped at it so the label never reads past it.
				int required = condition is BooleanCondition ? 1 : condition.Parameter.ParseInt();
				int existing = Mathf.Min(condition.Progress(GameState.Instance), required);
				map.Get<Text>("Text").text = string.Format("{0:n0}/{1:n0}", existing, required);

				float progress = Mathf.Clamp01((float) existing/required);
				RectTransform rt = map.Get<RectTransform>("Fill");
				if (progress > 0) {
					// A nonzero fill is at least 40 wide: on a 300-wide bar, 2/5 fills 120, while
					// 1/20 gives 15 and is raised to 40.
					rt.sizeDelta = new Vector2(Mathf.Max(progress * map.Get<RectTransform>("Bar").rect.width, 40), rt.sizeDelta.y);
				} else {
					rt.sizeDelta = new Vector2(0, rt.sizeDelta.y);
				}

				map.Get("Checkmark").SetActive(progress >= 1);
			}
		}

		// The template is hidden after cloning so only generated rows show.
		requirementCell.gameObject.SetActive(false);
	}
}
