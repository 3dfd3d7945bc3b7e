/*
 * Drives a two-sided dialogue overlay. StartDialogue stores the profile's segments and waits until
 * movie mode is off. Each pointer press then either finishes the running text or shows the next
 * segment. After the last segment, CompleteDialogue hides the textboxes and runs the completion
 * callback at the end of the frame. The left side also keeps a persistent character between
 * dialogues, with a partner taking priority over the current character. Custom speech bubbles and
 * props can be shown apart from the segments, and on iPhone X layouts the side elements sit 150
 * units further inward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MsgPack;
using MsgPack.Serialization;
using NanoUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterLayer : BaseUIElement, IPointerDownHandler, IEventSystemHandler
{
	/// <summary>
	/// Character id kept on the left side between dialogues; 0 means none.
	/// </summary>
	[SerializeField]
	private int currentCharacter;

	/// <summary>
	/// When nonzero, this id is shown on the left instead of currentCharacter.
	/// </summary>
	[SerializeField]
	private int partner;

	/// <summary>
	/// Profile id of the running dialogue, or 0; while nonzero it keeps the left side shown.
	/// </summary>
	[SerializeField]
	private int currentDialogue;

	private GameObject prop;

	/// <summary>
	/// Null whenever no dialogue runs, which is what DialogueInProgress checks.
	/// </summary>
	private List<DialogueSegment> segments;

	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private Image textboxBackground;

	[Header("Left Side")]
	[SerializeField]
	private Animator leftTextbox;

	[SerializeField]
	private Animator leftSpeechBubble;

	[SerializeField]
	private RectTransform leftSpeechBubbleRect;

	[SerializeField]
	private RunningText leftText;

	[SerializeField]
	private SpineCharacterSwitcher leftCharacter;

	[SerializeField]
	private RectTransform leftCharacterHolder;

	[Header("Right Side")]
	[SerializeField]
	private Animator rightTextbox;

	[SerializeField]
	private Animator rightSpeechBubble;

	[SerializeField]
	private RectTransform rightSpeechBubbleRect;

	[SerializeField]
	private RunningText rightText;

	[SerializeField]
	private SpineCharacterSwitcher rightCharacter;

	[SerializeField]
	private RectTransform rightCharacterHolder;

	/// <summary>
	/// Index of the next segment to show, not of the one on screen.
	/// </summary>
	private int currentSegment;

	private RunningText currentText;

	private Action completionAction;

	private bool isIphoneX;

	/// <summary>
	/// Records that the 150-unit iPhone X offset is already in the left bubble's position, so it is
	/// added only once.
	/// </summary>
	private bool leftBubbleOffsetApplied;

	private readonly Color black = Color.black;

	private readonly Color transparent = new Color(0f, 0f, 0f, 0f);

	public int CurrentCharacter
	{
		get
		{
			return currentCharacter;
		}
	}

	public SpineCharacter DisplayedCharacter
	{
		get
		{
			return leftCharacter.CurrentCharacter;
		}
	}

	public bool DialogueInProgress
	{
		get
		{
			return segments != null;
		}
	}

	public void Init(bool iPhoneX)
	{
		isIphoneX = iPhoneX;
		// The offsets add to the current positions, so a second call with true shifts everything
		// again.
		if (isIphoneX)
		{
			leftTextbox.GetComponent<RectTransform>().anchoredPosition += new Vector2(150f, 0f);
			rightTextbox.GetComponent<RectTransform>().anchoredPosition += new Vector2(-150f, 0f);
			leftCharacterHolder.anchoredPosition += new Vector2(150f, 0f);
			rightCharacterHolder.anchoredPosition += new Vector2(-150f, 0f);
		}
	}

	public void StartDialogue(DialogueProfile dialogueProfile, Action completionListener)
	{
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.MenuOpened, null).Add("name", "DialogueMenu"));
		// Reset clears any previous dialogue, while the opened event fires even for a null
		// profile, which only runs the listener at once.
		Reset();
		if (dialogueProfile != null)
		{
			segments = dialogueProfile.Dialogue;
			currentDialogue = dialogueProfile.ProfileId;
			completionAction = completionListener;
			backgroundImage.enabled = true;
			textboxBackground.DOColor(black, 0.5f);
			MovieModeToggled(MenuManager.Instance.MovieMode);
		}
		else if (completionListener != null)
		{
			completionListener();
		}
	}

	private void MovieModeToggled(bool toggle)
	{
		// While movie mode is on, the characters slide away and this handler stays subscribed; the
		// toggle back to off unsubscribes it, restores the characters and shows the first pending
		// segment.
		if (toggle)
		{
			MenuManager.Instance.OnMovieModeToggled += MovieModeToggled;
			Hide();
		}
		else
		{
			MenuManager.Instance.OnMovieModeToggled -= MovieModeToggled;
			Unhide();
			NextSegment();
		}
	}

	private void Reset()
	{
		segments = null;
		currentSegment = 0;
		currentDialogue = 0;
		completionAction = null;
		backgroundImage.enabled = false;
		textboxBackground.color = transparent;
		// The left character survives a reset whenever a partner or current character is set.
		if (partner == 0 && currentCharacter == 0)
		{
			leftCharacter.RemoveCharacter();
		}
		rightCharacter.RemoveCharacter();
		Unhide();
	}

	public SpineCharacter ShowCharacter(int id)
	{
		currentCharacter = id;
		ShowRequiredCharacter();
		return DisplayedCharacter;
	}

	public void RemoveCharacter()
	{
		ShowCharacter(0);
	}

	public void SetPartner(int id)
	{
		partner = id;
		ShowRequiredCharacter();
	}

	public void RemovePartner()
	{
		SetPartner(0);
	}

	public void AddProp(string propName)
	{
		prop = UnityEngine.Object.Instantiate(Assets.Load(propName));
		prop.transform.SetParent(leftCharacter.transform, false);
	}

	public void RemoveProp()
	{
		UnityEngine.Object.Destroy(prop);
		prop = null;
	}

	private void NextSegment()
	{
		if (!DialogueInProgress)
		{
			return;
		}
		// With three segments, calls show segments 0, 1 and 2, and the fourth call completes the
		// dialogue.
		if (currentSegment >= segments.Count)
		{
			CompleteDialogue();
			return;
		}
		SetSegment(segments[currentSegment]);
		currentSegment++;
	}

	private void SetSegment(DialogueSegment segment)
	{
		Animator textbox;
		RunningText text;
		SpineCharacterSwitcher character;
		GetElementsForPosition(segment.Position, out textbox, out text, out character);
		Animator listenerTextbox;
		RunningText listenerText;
		SpineCharacterSwitcher listenerCharacter;
		// The listener is always the side opposite the speaker.
		GetElementsForPosition((segment.Position == DialogueSegment.CharacterPosition.Right) ? DialogueSegment.CharacterPosition.Left : DialogueSegment.CharacterPosition.Right, out listenerTextbox, out listenerText, out listenerCharacter);
		if (character.Animator.isInitialized)
		{
			character.Animator.SetBool("Active", true);
		}
		if (listenerCharacter.Animator.isInitialized)
		{
			listenerCharacter.Animator.SetBool("Active", true);
		}
		textbox.gameObject.SetActive(true);
		textbox.SetBool("Active", true);
		character.SetCharacter(segment.CharacterID);
		if (character.CurrentCharacter != null)
		{
			character.CurrentCharacter.Graphic.DOColor(Color.white, 0.3f);
		}
		if (listenerTextbox.gameObject.activeSelf)
		{
			listenerTextbox.SetBool("Active", false);
		}
		// A side with no character loses its textbox; an existing listener stays visible but turns
		// gray while the speaker turns white.
		if (listenerCharacter.CurrentCharacter == null)
		{
			listenerTextbox.gameObject.SetActive(false);
		}
		else
		{
			listenerTextbox.gameObject.SetActive(true);
			listenerCharacter.CurrentCharacter.Graphic.DOColor(Color.gray, 0.3f);
		}
		currentText = text;
		text.text = segment.ToString();
		// The textbox is sized to the line count of the new text.
		textbox.GetComponent<TextboxSizer>().Resize(text.Lines);
		// An empty animation name leaves the speaker's animation unchanged.
		if (segment.Animation != string.Empty && character.CurrentCharacter != null)
		{
			character.CurrentCharacter.RunAnimation(segment.Animation, segment.LoopAnimation);
		}
	}

	public void SetCustomSpeechBubble(RectTransform content, DialogueSegment.CharacterPosition position = DialogueSegment.CharacterPosition.Left, Transform anchorOverride = null)
	{
		StartCoroutine(ShowCustomSpeechBubble(content, position, anchorOverride));
	}

	private IEnumerator ShowCustomSpeechBubble(RectTransform content, DialogueSegment.CharacterPosition position = DialogueSegment.CharacterPosition.Left, Transform anchorOverride = null)
	{
		Animator speechBubble;
		GetCustomContentSpeechBubbleForPosition(position, out speechBubble);
		SpeechbubbleSizer sizer = speechBubble.GetComponent<SpeechbubbleSizer>();
		content.gameObject.SetActive(true);
		if (anchorOverride != null)
		{
			speechBubble.transform.position = anchorOverride.position;
			// Moving the bubble to an absolute anchor overwrites the earlier offset, so the flag
			// is cleared and AdjustBubblePosition adds it again.
			if (speechBubble.transform == leftSpeechBubbleRect)
			{
				leftBubbleOffsetApplied = false;
			}
		}
		AdjustBubblePosition(speechBubble.transform);
		speechBubble.gameObject.SetActive(true);
		speechBubble.SetBool("Active", true);
		sizer.SetContent(content, false, false);
		// Resize waits one frame after the content is set.
		yield return null;
		sizer.Resize();
	}

	private void GetCustomContentSpeechBubbleForPosition(DialogueSegment.CharacterPosition position, out Animator speechBubble)
	{
		if (position == DialogueSegment.CharacterPosition.Left)
		{
			speechBubble = leftSpeechBubble;
		}
		else
		{
			speechBubble = rightSpeechBubble;
		}
	}

	public void RemoveCustomSpeechBubble(DialogueSegment.CharacterPosition position = DialogueSegment.CharacterPosition.Left)
	{
		Animator speechBubble;
		GetCustomContentSpeechBubbleForPosition(position, out speechBubble);
		speechBubble.SetBool("Active", false);
	}

	private void GetElementsForPosition(DialogueSegment.CharacterPosition position, out Animator textbox, out RunningText text, out SpineCharacterSwitcher character)
	{
		if (position == DialogueSegment.CharacterPosition.Left)
		{
			textbox = leftTextbox;
			text = leftText;
			character = leftCharacter;
		}
		else
		{
			textbox = rightTextbox;
			text = rightText;
			character = rightCharacter;
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!MenuManager.Instance.MovieMode)
		{
			// A press while text is still running only finishes it, the next press advances, and
			// all presses are ignored in movie mode.
			if (currentText.IsRunning)
			{
				currentText.StopText();
			}
			else
			{
				NextSegment();
			}
		}
	}

	public void CompleteDialogue(bool cancel = false)
	{
		// currentDialogue is cleared before ShowRequiredCharacter, so the left character stays
		// only for a partner or current character, while the right one is always hidden.
		currentDialogue = 0;
		segments = null;
		textboxBackground.DOColor(transparent, 0.5f);
		if (leftTextbox.isInitialized)
		{
			leftTextbox.SetBool("Active", false);
		}
		if (rightTextbox.isInitialized)
		{
			rightTextbox.SetBool("Active", false);
		}
		ShowRequiredCharacter();
		SetShown(rightCharacter, false);
		// A cancel or a missing callback hides the background at once; otherwise Complete keeps it
		// until the callback has run.
		if (completionAction != null && !cancel)
		{
			StartCoroutine(Complete());
		}
		else
		{
			backgroundImage.enabled = false;
		}
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.MenuClosed, null).Add("name", "DialogueMenu"));
	}

	private IEnumerator Complete()
	{
		// The background is hidden a frame after the callback only if that callback did not start
		// another dialogue.
		yield return new WaitForEndOfFrame();
		if (completionAction != null)
		{
			completionAction();
		}
		yield return new WaitForEndOfFrame();
		if (!DialogueInProgress)
		{
			backgroundImage.enabled = false;
		}
	}

	private void ShowRequiredCharacter()
	{
		bool shown = false;
		// Order: partner, then current character; a running dialogue alone keeps the left side
		// shown with whatever its segments set.
		if (partner != 0)
		{
			leftCharacter.SetCharacter(partner);
			shown = true;
		}
		else if (currentCharacter != 0)
		{
			leftCharacter.SetCharacter(currentCharacter);
			shown = true;
		}
		else if (currentDialogue != 0)
		{
			shown = true;
		}
		SetShown(leftCharacter, shown);
	}

	private static void SetShown(SpineCharacterSwitcher character, bool shown)
	{
		if (character.gameObject.activeSelf && character.Animator.isInitialized)
		{
			character.Animator.SetBool("Active", shown);
		}
		// Hiding silences the character instead of tinting it, and showing tints it back to white.
		if (!(character.CurrentCharacter == null))
		{
			if (shown)
			{
				character.CurrentCharacter.Graphic.DOColor(Color.white, 0.3f);
			}
			else
			{
				character.CurrentCharacter.ShutUp();
			}
		}
	}

	private void AdjustBubblePosition(Transform speechBubble)
	{
		// The offset applies only on iPhone X, only to the left bubble, and only once per
		// placement.
		if (isIphoneX && speechBubble == leftSpeechBubbleRect && !leftBubbleOffsetApplied)
		{
			leftBubbleOffsetApplied = true;
			leftSpeechBubbleRect.anchoredPosition = leftSpeechBubbleRect.anchoredPosition.Add(150f, 0f);
		}
	}

	private void Hide()
	{
		// Slides both holders 600 units outward over 0.2 seconds.
		leftCharacterHolder.DOAnchorPosX(-600f, 0.2f);
		rightCharacterHolder.DOAnchorPosX(600f, 0.2f);
	}

	private void Unhide()
	{
		// Returns to the resting positions Init sets: 0, or ±150 on iPhone X.
		leftCharacterHolder.DOAnchorPosX((!isIphoneX) ? 0 : 150, 0.2f);
		rightCharacterHolder.DOAnchorPosX((!isIphoneX) ? 0 : (-150), 0.2f);
	}
}
