/*
 * Fills a feed cell for an event tweet and plays its reward animation. OnInit picks the sender
 * image: a generated avatar for a manager profile, a character sprite otherwise, or none when
 * there is no sender. An EventResultTweet shows its own message and its first reward icon with the
 * envelope hidden. Any other tweet shows a localized received text under a closed envelope. OnTap
 * hands the cell to the tweet's action.
 */
using UnityEngine;
using UnityEngine.UI;

public class TweetEventCell : TweetCellBase
{
    [SerializeField]
    private GameObject closedEnvelope;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private RawImage rawIcon;

    [SerializeField]
    private Image collectible;

    [SerializeField]
    private Image bajadera;

    [SerializeField]
    private Text message;

    private bool collected;

    protected override void OnInit()
    {
        // A CharacterID of 0 or below means there is no sender, so both icon views are hidden.
        if (Tweet.CharacterID > 0)
        {
            System.Type type = GameProfile.Instance.TypeOfProfile(Tweet.CharacterID);
            if (type == typeof(ManagerProfile))
            {
                ManagerProfile profile = GameProfile.Instance.GetProfile<ManagerProfile>(Tweet.CharacterID);
                icon.gameObject.SetActive(value: false);
                AvatarGenerator.Create(rawIcon, profile.Look, reloadSkeleton: false);
            }
            else
            {
                if (rawIcon != null)
                {
                    rawIcon.gameObject.SetActive(value: false);
                }
                icon.sprite = IconUtility.Character(Tweet.CharacterID);
            }
        }
        else
        {
            rawIcon.gameObject.SetActive(value: false);
            icon.gameObject.SetActive(value: false);
        }
        EventResultTweet eventResultTweet = Tweet as EventResultTweet;
        if (eventResultTweet != null)
        {
            message.text = Tweet.Message;

            if (eventResultTweet.HasReward)
            {
                // Only the first resource's icon is used, since the loop breaks after one pass. An
                // empty map leaves the prefab's sprite.
                foreach (var resourceMap in eventResultTweet.Reward.GetResourceMap())
                {
                    collectible.sprite = Assets.Load<Sprite>(resourceMap.Key.IconPath);
                    break;
                }
            }
            closedEnvelope.SetActive(value: false);
            // The collectible icon and the bajadera image are both shown only when there is a
            // reward.
            collectible.gameObject.SetActive(eventResultTweet.HasReward);
            bajadera.gameObject.SetActive(eventResultTweet.HasReward);
        }
        else
        {
            // The tweet's own message is not used in this branch.
            message.text = GameController.Instance.Strings.Get("Tweet.EventReceived");
            collectible.gameObject.SetActive(value: false);
            closedEnvelope.SetActive(value: true);
        }
    }

    public void OnTap()
    {
        Tweet.Action(this);
    }

    public override void PlayAnimation(ResourceDictionary reward)
    {
        // Collecting is guarded so that the reward animation plays only once per cell.
        if (collected || reward == null)
        {
            return;
        }
        // The animation starts at the collectible icon's viewport point, so the reward appears to
        // come from where its icon is drawn.
        Vector2 origin = GameController.Instance.UICamera.WorldToViewportPoint(collectible.transform.position);
        AnimationData.Create(origin, reward.GetResourceMap(), isFixed: true).Play();
        collected = true;
    }
}
