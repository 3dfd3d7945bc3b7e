/*
 * Stacks tweet cells vertically in fixed-height slots. While enabled, it listens to TweetManager's
 * added and removed events; each added tweet gets a cell built from a per-type template and placed
 * in the next free slot. A tweet removed by the manager has its cell hidden. When a cell destroys
 * itself, RemoveTweet(TweetCellBase) slides the later cells up one slot and then tells the manager
 * to hide the tweet. A coroutine polls the manager every 20 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TweetLayout : MonoBehaviour
{
    private TweetManager manager;

    [SerializeField]
    private TweetCell baseTemplate;

    [SerializeField]
    private TweetCell demandTemplate;

    [SerializeField]
    private TweetEventCell baseEventTemplate;

    [SerializeField]
    private TweetEventCell eventATemplate;

    [SerializeField]
    private TweetEventCell eventBTemplate;

    [SerializeField]
    private TweetCellRankChange rankChangedTemplate;

    [SerializeField]
    private TweetCell touristDropTemplate;

    [SerializeField]
    private TweetCell rewardTemplate;

    private float height;

    /// <summary>
    /// List order is slot order: the cell at index i sits at CalculateY(i).
    /// </summary>
    private List<TweetCellBase> tweets = new List<TweetCellBase>();

    private void Awake()
    {
        StartCoroutine(CheckForNewTweets());
        // The coroutine's first yield waits a frame, so height is set before the coroutine reads
        // any positions.
        height = GetComponent<RectTransform>().sizeDelta.y;
    }

    private void TweetAdded(BaseTweet tweet)
    {
        TweetCellBase content = Object.Instantiate(GetTemplate(tweet));
        // Templates may be inactive in the scene, so each copy is activated explicitly.
        content.gameObject.SetActive(value: true);
        content.transform.SetParent(base.transform, worldPositionStays: false);
        content.RectTransform.anchoredPosition = GetFreePosition();
        // The cell-based RemoveTweet overload becomes the cell's removeAction, which DestroySelf
        // calls.
        content.Init(tweet, RemoveTweet);
        tweets.Add(content);
    }

    private TweetCellBase GetTemplate(BaseTweet tweet)
    {
        switch (tweet.Type)
        {
            case TweetType.Demand:
                return demandTemplate;
            case TweetType.EventResult:
                {
                    EventResultTweet eventResultTweet = tweet as EventResultTweet;
                    if (eventResultTweet != null)
                    {
                        // Branch 0 uses template A and any other branch uses template B; a tweet
                        // that is not an EventResultTweet falls through to baseTemplate.
                        return (eventResultTweet.Branch != 0) ? eventBTemplate : eventATemplate;
                    }
                    break;
                }
            case TweetType.EventActive:
                return baseEventTemplate;
            case TweetType.RankChange:
                return rankChangedTemplate;
            case TweetType.TouristDrop:
                return touristDropTemplate;
            case TweetType.BuildReward:
                return rewardTemplate;
        }
        return baseTemplate;
    }

    private void RemoveTweet(BaseTweet tweet)
    {
        foreach (TweetCellBase tweetCell in tweets)
        {
            if (tweetCell.Tweet == tweet)
            {
                tweetCell.Hide();
                break;
            }
        }
    }

    private void RemoveTweet(TweetCellBase cell)
    {
        // Cells from the removed cell's index onward move up one slot. Example: removing index 1
        // of 3 moves the former index 2 to CalculateY(1). A cell that is not in the list gives -1,
        // and then every cell is re-placed.
        int index = tweets.IndexOf(cell);
        tweets.Remove(cell);
        Sequence sequence = DOTween.Sequence();
        for (int i = 0; i < tweets.Count; i++)
        {
            if (i >= index)
            {
                // Append makes each 0.2 s slide run one after another; SetEase here applies to the
                // whole sequence.
                sequence.Append(tweets[i].RectTransform.DOAnchorPosY(CalculateY(i), 0.2f)).SetEase(Ease.OutSine);
            }
        }
        if (LoadManager())
        {
            // The manager is told only after all the slides have finished.
            sequence.AppendCallback(delegate
            {
                manager.HideTweet(cell.Tweet);
            });
        }
    }

    private Vector2 GetFreePosition()
    {
        return new Vector2(0f, CalculateY(tweets.Count));
    }

    private float CalculateY(int index)
    {
        // With height 100, index 0 sits at -50 and index 2 at -250.
        return -(index * height / 1f + 50f);
    }

    private IEnumerator CheckForNewTweets()
    {
        // After one frame, each cycle waits 3 s, updates the manager, then waits 17 s, so updates
        // run 20 s apart until the layout is disabled.
        yield return null;
        while (base.isActiveAndEnabled)
        {
            yield return new WaitForSeconds(3f);
            if (LoadManager())
            {
                manager.Update();
            }
            yield return new WaitForSeconds(17f);
        }
    }

    /// <summary>
    /// Caches TweetManager.Instance on first success and returns false while it is still null.
    /// </summary>
    private bool LoadManager()
    {
        if (manager != null)
        {
            return true;
        }
        manager = TweetManager.Instance;
        return manager != null;
    }

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps the static events from
        // calling a disabled layout.
        TweetManager.OnTweetAdded += TweetAdded;
        TweetManager.OnTweetRemoved += RemoveTweet;
    }

    private void OnDisable()
    {
        TweetManager.OnTweetAdded -= TweetAdded;
        TweetManager.OnTweetRemoved -= RemoveTweet;
    }
}
