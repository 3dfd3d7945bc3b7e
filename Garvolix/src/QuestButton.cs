/*
 * Shows quest events from QuestManager as a short notification that takes the place of the quest
 * button, one at a time. Started, updated and completed events become QuestNotification entries.
 * Show records the quest's profile id, Enqueue merges or queues the entry, and ShowNext pulls the
 * next still-relevant entry when nothing is showing and the button is not hidden. Each shown entry
 * runs a DOTween chain: AnimateOpening, then a hold in OpenComplete, then AnimateClosing, then
 * CloseComplete, which clears the entry and calls ShowNext again. All chained tweens share
 * TWEEN_ID, so one Kill cuts the chain.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;


public class QuestButton : BaseUIElement
{
    private enum State
    {
        Button,
        Transition,
        Tweet
    }
    private enum QuestNotificationType
    {
        New,
        Update,
        Done
    }

    public CanvasGroup CanvasGroup;
    [Header("Button Section")]
    [SerializeField]
    private GameObject button;
    [SerializeField]
    private GameObject newMarker;
    [SerializeField]
    private Text newNumber;
    [SerializeField]
    private GameObject updatedMarker;
    [SerializeField]
    private GameObject completedMarker;
    [SerializeField]
    private Animator buttonAnimator;
    [SerializeField]
    private RectTransform buttonIcon;
    [Header("Notification Section")]
    [SerializeField]
    private GameObject tweet;
    [SerializeField]
    private RectTransform characterHolder;
    [SerializeField]
    private Image characterIcon;
    [SerializeField]
    private Text questName;
    [SerializeField]
    private Text newText;
    [SerializeField]
    private Text progressText;
    [SerializeField]
    private Text finishText;
    [Header("Positioning Section")]
    [SerializeField]
    private RectTransform tweetHolder;
    [SerializeField]
    private float defaultXPosition;
    [SerializeField]
    private float activeTweetXPosition;

    /// <summary>
    /// Starts as Button, the enum's first value. It is Tweet only between OpenComplete and the next
    /// AnimateClosing, and AnimateOpening reads it to keep the character's scale when an entry is
    /// swapped while already open.
    /// </summary>
    private State state;

    /// <summary>
    /// Queued entry for one quest event. Equals and GetHashCode give value equality on quest and
    /// type, which Queue.Contains in Enqueue uses to drop duplicates.
    /// </summary>
    private class QuestNotification
    {
        public Quests.ActiveQuestData quest;
        public QuestNotificationType type;
        public float delay;

        public static QuestNotification Create(Quests.ActiveQuestData _quest, QuestNotificationType _type)
        {
            // Delay is the hold time in seconds that OpenComplete waits before closing: 3 for
            // Update, 6 for New and Done.
            return new QuestNotification
            {
                quest = _quest,
                type = _type,
                delay = _type == QuestNotificationType.Update ? 3 : 6
            };
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj.GetType() == GetType() && Equals((QuestNotification) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((quest != null ? quest.GetHashCode() : 0) * 397) ^ (int) type;
            }
        }

        private bool Equals(QuestNotification other)
        {
            return Equals(quest, other.quest) && type == other.type;
        }
    }

    private bool hidden;
    /// <summary>
    /// Profile id from the most recent event, recorded even when Enqueue merges or drops the entry.
    /// ButtonClicked falls back to it when no entry is showing.
    /// </summary>
    private int lastQuest;
    private QuestNotification currentNotification;
    private readonly Queue<QuestNotification> notificationQueue = new Queue<QuestNotification>();
    /// <summary>
    /// Kill with this id stops a pending open, hold or close. Passing false does not jump the
    /// tweens to their end.
    /// </summary>
    private readonly string TWEEN_ID = "dgklsjz8iofdjgioe";

    private void OnEnable()
    {
        QuestManager.OnQuestStarted += QuestStarted;
        QuestManager.OnQuestsUpdated += QuestUpdated;
        QuestManager.OnQuestCompleted += QuestCompleted;
    }

    private void OnDisable()
    {
        QuestManager.OnQuestStarted -= QuestStarted;
        QuestManager.OnQuestsUpdated -= QuestUpdated;
        QuestManager.OnQuestCompleted -= QuestCompleted;
    }

    private void Awake()
    {
        button.SetActive(true);
        tweet.SetActive(false);
        characterHolder.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        DOTween.Kill(TWEEN_ID,false);
    }

    public void SetNewQuests(int amountOfNewQuests, bool activeQuestUpdated, bool hasFinishedQuests)
    {
        if (buttonAnimator.isActiveAndEnabled)
            buttonAnimator.SetBool("IsActive",amountOfNewQuests>0 || hasFinishedQuests);

        completedMarker.SetActive(hasFinishedQuests);
        newMarker.SetActive(amountOfNewQuests > 0);
        // Markers follow a priority. With 2 new quests only newMarker shows, with "2". With 0 new
        // and none finished, updatedMarker shows if the active quest changed or any city event is
        // running.
        updatedMarker.SetActive((activeQuestUpdated || GameState.Instance.CityState.CityEvents.ActiveEvents.Count>0) && amountOfNewQuests == 0 && !hasFinishedQuests);
        newNumber.text = amountOfNewQuests.ToString();
    }

    public void SetHidden(bool _hidden)
    {
        // Repeating the current value returns early, so running tweens are not killed and
        // restarted.
        if (hidden == _hidden)
            return;

        hidden = _hidden;
        DOTween.Kill(TWEEN_ID,false);

        // Hiding plays the close animation, whose CloseComplete clears the current entry; unhiding
        // then lets ShowNext resume the queue.
        if (hidden)
        {
            AnimateClosing();
        }
        else if (!hidden)
        {
            ShowNext();
        }
    }

    private void QuestStarted(Quests.ActiveQuestData quest)
    {
        Show(QuestNotification.Create(quest, QuestNotificationType.New));
    }

    private void QuestUpdated(Quests.ActiveQuestData quest) {
        // show notification
        if (!quest.CheckForTaskCompletion()) {
            Show(QuestNotification.Create(quest, QuestNotificationType.Update));
        }
    }

    private void QuestCompleted(Quests.ActiveQuestData quest) {
        Show(QuestNotification.Create(quest, QuestNotificationType.Done));
    }

    private void Show(QuestNotification notification)
    {
        lastQuest = notification.quest.Profile.ProfileId;
        Enqueue(notification);
        ShowNext();
    }

    private void ShowNext()
    {
        // An entry that fails a check below is discarded, not requeued. The loop ends once one is
        // shown, because ShowCurrent leaves currentNotification set.
        while (!hidden && currentNotification == null && notificationQueue.Count > 0)
        {
            var nextNotification = notificationQueue.Dequeue();
            if (!GameState.Instance.TasksState.ActiveQuests.ContainsKey(nextNotification.quest.Profile.ProfileId))
                continue; // quest no longer active
            if (nextNotification.quest.IsRewardReady && nextNotification.type != QuestNotificationType.Done)
                continue; // skip old notification, in a queue instantly finished
            // A quest still flagged new only shows its New entry.
            if (nextNotification.quest.IsNew && nextNotification.type != QuestNotificationType.New)
                continue;

            currentNotification = nextNotification;
            ShowCurrent();
        }
    }

    private void ShowOverride(QuestNotification notification)
    {
        // Called from Enqueue only while an entry is current. If the button is hidden, the new
        // entry is dropped rather than queued.
        if (hidden || currentNotification == null)
            return;

        currentNotification = notification;
        ShowCurrent();
    }

    private void ShowCurrent()
    {
        SetNotificationContent(currentNotification);
        AnimateOpening();
    }

    private void Enqueue(QuestNotification notification)
    {
        // An event for the quest already on screen (same reference) is merged instead of queued.
        // Update over Update rewrites the text in place without restarting the hold, Update then
        // Done replaces the entry and reopens, and any other pair is dropped.
        if (currentNotification != null && currentNotification.quest == notification.quest)
        {
            if (currentNotification.type == QuestNotificationType.Update && notification.type == QuestNotificationType.Update)
            {
                SetNotificationContent(notification);
            }
            else if (currentNotification.type == QuestNotificationType.Update && notification.type == QuestNotificationType.Done)
            {
                ShowOverride(notification);
            }
        }
        else
        {
            // Contains uses the overridden Equals, so a second entry with the same quest and type
            // is not queued twice.
            if (!notificationQueue.Contains(notification))
                notificationQueue.Enqueue(notification);
        }
    }

    private void SetNotificationContent(QuestNotification notification)
    {
        // The icon comes from the advisor for the quest's category. Exactly one of the three
        // status texts is turned on to match the type.
        characterIcon.sprite = IconUtility.Character(Parameters.Instance.GetAdvisorForCategory(notification.quest.Profile.Category));
        questName.text = NanoText.Format(notification.quest.Profile.Name);

        finishText.gameObject.SetActive(notification.type == QuestNotificationType.Done);
        progressText.gameObject.SetActive(notification.type == QuestNotificationType.Update);
        newText.gameObject.SetActive(notification.type == QuestNotificationType.New);

        if (notification.type == QuestNotificationType.Update)
        {
            var currentStep = notification.quest.Profile.Progression.Steps.GetByKey(notification.quest.NextStep).Value;
            int progress = notification.quest.ActionProgress(notification.quest.NextStep);
            progressText.text = QuestManager.GetActionString(currentStep, notification.quest.IsRewardReady, progress, true);
        }
    }

    private void AnimateOpening()
    {
        if (state != State.Tweet)
        {
            // Opening from the idle button starts the character at zero width so it grows in. If a
            // tweet is already open, its current scale is kept.
            characterHolder.localScale = characterHolder.localScale.SetX(0);
        }

        state = State.Transition;
        characterHolder.gameObject.SetActive(true);

        DOTween.Kill(TWEEN_ID,false);

        // Timeline: a 0.5 s wait, a 0.4 s shrink of the button icon to (0,1,0), the swap of button
        // for tweet, then a 0.4 s character grow alongside a 0.2 s slide, about 1.3 s before
        // OpenComplete.
        var s = DOTween.Sequence()
            .SetDelay(0.5f)
            .Append(buttonIcon.transform.DOScale(Vector3.up, 0.4f).SetEase(Ease.InBack))
            .AppendCallback(() =>
            {
                tweet.SetActive(true);
                button.SetActive(false);
            })
            .Append(characterHolder.DOScaleX(1, 0.4f).SetEase(Ease.OutBack))
            .Join(tweetHolder.DOAnchorPosX(activeTweetXPosition, 0.2f).SetEase(Ease.InBack))
            .OnComplete(OpenComplete)
            .SetId(TWEEN_ID);
    }

    private void OpenComplete()
    {
        state = State.Tweet;

        // With no entry to hold, the tweet closes after 0.5 s; otherwise it stays for the entry's
        // delay, for example 3 s for an update.
        if (currentNotification == null)
        {
            DOTween.Sequence()
                .SetDelay(0.5f)
                .OnComplete(AnimateClosing)
                .SetId(TWEEN_ID);
        }
        else
        {
            DOTween.Sequence()
                .SetDelay(currentNotification.delay)
                .OnComplete(AnimateClosing)
                .SetId(TWEEN_ID);
        }
    }

    private void AnimateClosing()
    {
        state = State.Transition;

        // Only the slide carries TWEEN_ID and the completion callback. The character shrink has no
        // id, so Kill(TWEEN_ID) leaves it running.
        tweetHolder.DOAnchorPosX(defaultXPosition, 0.2f).SetEase(Ease.InBack).OnComplete(CloseComplete).SetId(TWEEN_ID);
        characterHolder.DOScaleX(0, 0.2f).SetEase(Ease.InBack);
    }

    private void CloseComplete()
    {
        button.SetActive(true);
        buttonIcon.transform.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack);

        tweet.SetActive(false);
        characterHolder.gameObject.SetActive(false);
        state = State.Button;
        currentNotification = null;
        ShowNext();
    }

    public void ButtonClicked()
    {
        // Cuts the hold so the entry closes now. currentNotification is still set below, because
        // it is cleared only in CloseComplete after the slide.
        DOTween.Kill(TWEEN_ID,false);

        AnimateClosing();
        if (currentNotification == null)
            QuestManager.Instance.QuestButtonClicked(lastQuest);
        else
            QuestManager.Instance.QuestButtonClicked(currentNotification.quest);
    }

    private string GetString(string suffix, string fallback)
    {
        // Looks up "HudMainMenu." plus suffix, so suffix "Quest" gives "HudMainMenu.Quest".
        // Returns fallback when the formatted text is null or empty.
        string returnValue = NanoText.Format(GameController.Instance.Strings.Get("HudMainMenu." + suffix));
        if(string.IsNullOrEmpty(returnValue))
        {
            returnValue = fallback;
        }
        return returnValue;
    }
}
