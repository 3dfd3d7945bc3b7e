/*
 * Fills a tweet cell from its BaseTweet when the base class's Init calls OnInit. It sets the
 * avatar (generated for manager profiles, a sprite otherwise), the message text, the demand
 * marker, and which click handler the button gets for the tweet's kind. A timed demand tweet runs
 * a once-per-second Timer coroutine that makes the exclamation bounce near expiry. ToggleSize
 * slides the cell mostly aside and back again. Collect runs the tweet's action and then hides the
 * cell.
 */
using System.Collections;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class TweetCell : TweetCellBase
{
    [SerializeField]
    private RectTransform iconHolder;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private RawImage rawIcon;

    [SerializeField]
    private Image collectible;

    [SerializeField]
    private Text message;

    [SerializeField]
    private GameObject demandIndicator;

    [SerializeField]
    private Button button;

    private bool hidden;

    private bool intensified;

    protected override void OnInit()
    {
        // Manager-profile characters get an avatar generated into rawIcon, while other characters
        // use a static sprite in icon.
        System.Type type = GameProfile.Instance.TypeOfProfile(Tweet.CharacterID);
        if (type == typeof(ManagerProfile))
        {
            ManagerProfile profile = GameProfile.Instance.GetProfile<ManagerProfile>(Tweet.CharacterID);
            icon.gameObject.SetActive(value: false);
            AvatarGenerator.Create(rawIcon, profile.Look, reloadSkeleton: false);
        }
        else
        {
            // Some templates may have no rawIcon assigned, hence the null check before hiding it.
            if (rawIcon != null)
            {
                rawIcon.gameObject.SetActive(value: false);
            }
            icon.sprite = IconUtility.Character(Tweet.CharacterID);
        }
        message.text = Tweet.Message;
        demandIndicator.SetActive(Tweet.Type == TweetType.Demand);
        if (Tweet.IsTimed)
        {
            // If the tweet is not a DemandTweet, the cast yields null and Timer only restores the
            // indicator and refreshes the manager.
            StartCoroutine(Timer(Tweet as DemandTweet));
        }
        // Response tweets are checked before the type branches: a non-empty reward shows its first
        // collectible and tapping collects it, and otherwise tapping just hides the cell.
        if (Tweet.IsResponse)
        {
            ResponseTweet responseTweet = Tweet as ResponseTweet;
            if (responseTweet != null && responseTweet.Reward != null && !responseTweet.Reward.IsEmpty())
            {
                collectible.sprite = Assets.Load<Sprite>(IconUtility.CollectiblePath(responseTweet.Reward.GetFirstCollectible()));
                collectible.gameObject.SetActive(value: true);
                // Clearing listeners before adding one keeps a re-initialized cell from stacking
                // handlers.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(Collect);
            }
            else
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(Hide);
            }
        }
        else if (Tweet.Type == TweetType.EventResult)
        {
            EventResultTweet eventResultTweet = Tweet as EventResultTweet;
            if (eventResultTweet != null && eventResultTweet.HasReward)
            {
                // Only the first resource's icon is shown; the loop exists only to reach the map's
                // first entry.
                foreach (var resourceMap in eventResultTweet.Reward.GetResourceMap())
                {
                    collectible.sprite = Assets.Load<Sprite>(resourceMap.Key.IconPath);
                    break;
                }
                collectible.gameObject.SetActive(value: true);
            }
            // Event result tweets always collect on tap, even when they have no reward.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Collect);
        }
        else if (Tweet.Type == TweetType.BuildReward)
        {
            BuildRewardTweet buildRewardTweet = Tweet as BuildRewardTweet;
            if (buildRewardTweet != null && buildRewardTweet.HasReward)
            {
                var resourceMap = buildRewardTweet.Reward.GetResourceMap();

                foreach (var resource in resourceMap)
                {
                    collectible.sprite = Assets.Load<Sprite>(resource.Key.IconPath);
                    break;
                }
                collectible.gameObject.SetActive(value: true);
            }
            else
            {
                collectible.gameObject.SetActive(value: false);
            }
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Collect);
        }
        else if (Tweet.IsDemand)
        {
            // Demand tweets toggle the cell's slide position on tap instead of hiding it.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(ToggleSize);
        }
        else
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Hide);
        }
        if (Tweet.AutoHide)
        {
            StartCoroutine(AutoHide());
        }
    }

    private IEnumerator Timer(DemandTweet demand)
    {
        if (demand != null)
        {
            // The loop checks once a second and ends when the current time reaches EndTime, or
            // early if EndTime is reset to 0.
            while (NanoTime.CurrentTime < demand.EndTime)
            {
                if (demand.EndTime == 0L)
                {
                    break;
                }
                // The bounce starts in the final sixth of the configured duration: with
                // tweetDurationDemand 600, the exclamation intensifies once fewer than 100 time
                // units remain.
                if (demand.EndTime - NanoTime.CurrentTime < Parameters.Instance.LongForKey("tweetDurationDemand", 0L) / 6f)
                {
                    IntensifyExclamation();
                }
                yield return new WaitForSeconds(1f);
            }
        }
        // After the countdown the indicator is reset and TweetManager is asked to update.
        PacifyExclamation();
        TweetManager.Instance.Update();
    }

    private void ToggleSize()
    {
        // Killing tweens by the ids set below lets a quick second tap reverse from the current
        // position instead of running two tweens at once; iconHolder's tween uses icon as its id.
        DOTween.Kill(RectTransform);
        DOTween.Kill(icon);
        DOTween.Kill(message);
        Ease ease = Ease.InOutSine;
        // Hidden layout puts the cell at X 350, the icon at -150 and the message at 65; showing
        // returns them to 0, 190 and -17 over 0.2 s.
        if (hidden)
        {
            RectTransform.DOLocalMoveX(0f, 0.2f).SetEase(ease).SetId(RectTransform);
            iconHolder.DOLocalMoveX(190f, 0.2f).SetEase(ease).SetId(icon);
            message.rectTransform.DOLocalMoveX(-17f, 0.2f).SetEase(ease).SetId(message);
            hidden = false;
        }
        else
        {
            RectTransform.DOLocalMoveX(350f, 0.2f).SetEase(ease).SetId(RectTransform);
            iconHolder.DOLocalMoveX(-150f, 0.2f).SetEase(ease).SetId(icon);
            message.rectTransform.DOLocalMoveX(65f, 0.2f).SetEase(ease).SetId(message);
            hidden = true;
        }
    }

    public void Collect()
    {
        // The action runs before Hide, because Hide's OnHide removes the button listeners; the
        // action receives this cell.
        Tweet.Action(this);
        Hide();
    }

    public override void PlayAnimation(ResourceDictionary reward)
    {
        if (reward != null)
        {
            // The collectible icon's position, converted to viewport coordinates, becomes the
            // starting point of the reward animation.
            Vector2 origin = GameController.Instance.UICamera.WorldToViewportPoint(collectible.transform.position);
            AnimationData.Create(origin, reward.GetResourceMap(), isFixed: true).Play();
        }
    }

    protected override void OnHide()
    {
        // Dropping the listeners stops further taps from firing actions while the cell closes.
        button.onClick.RemoveAllListeners();
    }

    public void IntensifyExclamation()
    {
        if (!intensified)
        {
            // Timer calls this every second in the final stretch, and the intensified flag makes
            // only the first call switch animators: the cell's own animator is disabled while the
            // indicator bounces.
            GetComponent<Animator>().enabled = false;
            demandIndicator.GetComponent<Animator>().SetBool("Bounce", value: true);
            intensified = true;
        }
    }

    public void PacifyExclamation()
    {
        demandIndicator.GetComponent<Animator>().SetBool("Bounce", value: false);
        GetComponent<Animator>().enabled = true;
        intensified = false;
        // Clears any rotation the bounce left on the indicator.
        demandIndicator.transform.eulerAngles = Vector2.zero;
    }
}
