using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base item for all menus in Airport City
/// </summary>
/// <remarks><para>Contains all necessary basic code to allow the MenuManager to perform all needed tasks related to managing menus without switch statements</para>
/// <para>Handles: AnimationEvents for opening and closing and triggers for tutorial display and focusing/unfocusing</para></remarks>
public class BaseMenu : BaseUIElement {
	#region Events
	/// <summary>
	/// Subscribeab delegate for all events related to menus closing
	/// </summary>
	public delegate void MenuClosed(BaseMenu menu);
	/// <summary>
	/// Raised from DestroySelf only on a real close, never when the menu is merely hidden.
	/// </summary>
	public static event MenuClosed CloseMenu;
	#endregion


	#region Serialized Fields
	#pragma warning disable 0649
	[Header("Basic Properties")]
	[SerializeField, Tooltip("While this menu is the only one on the stack," +
		" these items will temporarily lose their raycastability.")] // Should really be a ICanvasRaycastFilter, but unity serialization doesn't recognize interfaces.
	private Graphic[] unraycastOnSingleFocus;
	#pragma warning restore 0649
	#endregion

	#region Variables
	protected NanoLog logger = NanoLog.CreateLogger("BaseMenu", new Color(0.5f, 0.28f, 1f), true);
	private int character;
	private string prop;
	protected Animator animator;
	private bool shouldHide;

	protected MenuState menuState;

	protected enum MenuState {
		Opening,
		Active,
		Closing,
		Closed
	}
	#endregion

	#region Properties
	/// <summary>
	/// Defines which HUD should be displayed with this menu.
	/// </summary>
	public virtual HUDState StateOfHUD { get { return HUDState.ShowTop; } }
	/// <summary>
	/// Should this menu close and destroy itself automatically after its animation has finished playing.
	/// </summary>
	public virtual bool AutoClose { get { return false; } }
	/// <summary>
	/// Should the menu close when there's an drag.
	/// </summary>
	public virtual bool ClosesOnDrag { get { return false; } }
	/// <summary>
	/// Should there be any game behind the menu cannot be tapped?
	/// </summary>
	public virtual bool ShouldKillTouches { get { return true; } }
	/// <summary>
	/// Should this menu replaces other open menus, if it were to open again?
	/// </summary>
	public virtual bool IsUnique { get { return true; } }

	protected virtual Feature FeatureTutorial { get { return Feature.None; } }
	#endregion

	#region UnityMethods
	protected virtual void Awake() {
		animator = GetComponent<Animator>();
		menuState = MenuState.Opening;
		logger.SetSender(this);
	}

	private void Start() {
		// Touches stay blocked while this menu's feature tutorial is unfinished, until OnOpen
		// allows them again.
		if(!GameState.Instance.TutorialState.IsFeatureTutorialFinished(FeatureTutorial, string.Empty)) {
			MenuManager.Instance.BlockMenuTouches();
		}

		EventManager.Instance.CallEvent(EventData.Create(GameEvent.MenuShown, null).Add("name", GetType().Name));

		// A menu with no open-animation behaviour would never get OnOpenAnimationFinished, so it
		// opens at once here.
		if(animator == null || animator.GetBehaviour<MenuOpenAnimationBehaviour>() == null) {
			OnOpen();
		}

		Initialize();
	}
	#endregion

	#region ClassMethods
	protected virtual void Initialize() { }

	/// <summary>
	/// After a hide, the animation event fires again on unhide. Clearing shouldHide lets the next
	/// open call OnOpen.
	/// </summary>
	public void OnOpenAnimationFinished() {
		if(!shouldHide)
			OnOpen();

		shouldHide = false;
	}

	public virtual void ExitMenu() {
		InitiateClosing(false);
	}

	public virtual void Hide() {
		InitiateClosing(true);
	}

	public virtual void QuickHide() {
		shouldHide = true;
		DestroySelf();
	}

	/// <summary>
	/// Touches stay blocked until OnClose, or until a later OnOpen after a temporary hide. With no
	/// close animation the menu is torn down immediately.
	/// </summary>
	private void InitiateClosing(bool isTemporary) {
		menuState = MenuState.Closing;
		MenuManager.Instance.BlockMenuTouches();
		RemoveCharacter();

		shouldHide = isTemporary;
		if(animator != null && animator.GetBehaviour<MenuCloseAnimationBehaviour>() != null) {
			animator.SetBool("Opened", false);
		} else DestroySelf();	
	}

	public virtual void Unhide() {
		gameObject.SetActive(true);
		OnUnhide();
		if(animator != null)
			animator.SetBool("Opened", true);
	}

	protected virtual void OnUnhide() {
	}

	protected virtual void OnHide() {
	}

	public void SetBackgroundRaycast(bool isActive) {
		for(int i = 0; i < unraycastOnSingleFocus.Length; i++) {
			if(unraycastOnSingleFocus[i] != null)
				unraycastOnSingleFocus[i].raycastTarget = isActive;
		}
	}

	public void Focus() {
		if(menuState != MenuState.Closing) {
			// Background graphics stop taking raycasts only while this is the single active menu.
			SetBackgroundRaycast(!MenuManager.Instance.IsSingleMenuActive);
			OnFocus();
		}
	}

	public void Unfocus() {
		if(menuState != MenuState.Closing) {
			SetBackgroundRaycast(!MenuManager.Instance.IsSingleMenuActive);
			OnUnfocus();
		}
	}

	protected virtual void OnFocus() {
	}

	protected virtual void OnUnfocus() {
	}

	protected virtual void OnOpen() {
		menuState = MenuState.Active;
		MenuManager.Instance.AllowMenuTouches();
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.MenuOpened, null).Add("name", GetType().Name));
		TriggerTutorial(FeatureTutorial);
	}

	protected virtual void OnClose() {
		MenuManager.Instance.AllowMenuTouches();
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.MenuClosed, null).Add("name", GetType().Name));
	}

	protected SpineCharacter ShowCharacter(int id) {
		character = id;
		return MenuManager.Instance.CharacterLayer.ShowCharacter(character);
	}

	protected void RemoveCharacter() {
		// Removes the character only if it is still the one this menu showed, so a character shown
		// by another menu survives.
		if(MenuManager.Instance.CharacterLayer.CurrentCharacter == character) {
			MenuManager.Instance.CharacterLayer.RemoveCharacter();
		}
	}

	/// <summary>
	/// The Closed state makes this run once, even though both the animation path and OnDisable can
	/// reach it. A hide only deactivates the object and skips CloseMenu and OnClose.
	/// </summary>
	public override void DestroySelf() {
		if(menuState != MenuState.Closed) {
			menuState = MenuState.Closed;
			if(shouldHide) {
				OnHide();
				gameObject.SetActive(false);
			} else {
				if(CloseMenu != null) CloseMenu(this);
				OnClose();
				base.DestroySelf();
			}
		}
	}

	protected static T Load<T>() where T : BaseMenu {
		// The prefab path is built from the type name, for example "Menus/ShopMenu" for ShopMenu.
		return Instantiate(Assets.Load<T>("Menus/" + typeof(T), null), MenuManager.Instance.MenuLayer);
	}

	protected static T LoadTutorialVariant<T>() where T : BaseMenu {
		return Instantiate(Assets.Load<T>("Menus/Tutorial/" + typeof(T), null), MenuManager.Instance.MenuLayer);
	}

	protected void TriggerTutorial(Feature feature, bool allowedDuringVisit = false) {
		// Tutorials are suppressed while visiting unless the caller allows them.
		bool canShow = allowedDuringVisit || !GameController.Instance.VisitManager.IsVisiting;

		if(feature != Feature.None && canShow) {
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial, null).Add("feature", feature));
		}
	}

	/// <summary>
	/// Handles a menu deactivated mid-close, whose close animation would never finish, by
	/// completing the destroy now.
	/// </summary>
	protected void OnDisable() {
		if(this.menuState == MenuState.Closing) {
			this.DestroySelf();
		}

	}
	#endregion

}
