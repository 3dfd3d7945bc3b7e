/*
 * Shows a leaderboard rank change. The points label counts up from 0 over 2 s, and then the rank
 * label counts from the old rank to the current one over 1.5 s. The leaderboard type picks the
 * icon and label, and a tap opens the matching social menu before hiding the cell.
 */
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class TweetCellRankChange : TweetCellBase
{
    [SerializeField]
    private Text rankLabel;

    [SerializeField]
    private Text pointsLabel;

    [SerializeField]
    private Text typeLabel;

    [SerializeField]
    private Image typeImage;

    protected override void OnInit()
    {
        RankChangeTweet tweet = Tweet as RankChangeTweet;
        // A cell whose tweet is not a RankChangeTweet stays unfilled and never auto-hides.
        if (tweet != null)
        {
            // The label shows the old rank until the chained count, which starts after the points
            // count completes, moves it to the current rank.
            rankLabel.text = "# " + NanoText.ToThousandsString(tweet.OldRank);
            Utility.DOCountInt(pointsLabel, 0, tweet.PointsGained, 2f, "{0:n0}").OnComplete(delegate
            {
                Utility.DOCountInt(rankLabel, tweet.OldRank, tweet.CurrentRank, 1.5f, "# {0:n0}");
            });
            base.gameObject.name = "Rank Change Tweet (" + tweet.LeaderboardType + ")";
            switch (tweet.LeaderboardType)
            {
                case LeaderboardType.Residents:
                    typeImage.sprite = GameResource.Population.Sprite;
                    typeLabel.text = "Residents";
                    break;
                case LeaderboardType.Tourists:
                    typeImage.sprite = GameResource.Tourists.Sprite;
                    typeLabel.text = "Tourists";
                    break;
                default:
                    // Any other leaderboard type hides the icon and is labelled "Resources".
                    typeImage.gameObject.SetActive(value: false);
                    typeLabel.text = "Resources";
                    break;
            }
            if (Tweet.AutoHide)
            {
                StartCoroutine(AutoHide());
            }
        }
    }

    public void OnTap()
    {
        RankChangeTweet rankChangeTweet = Tweet as RankChangeTweet;
        // Leaderboard types other than Residents and Tourists open no menu and only hide; a tweet
        // that is not a RankChangeTweet makes the cast null and this switch throws.
        switch (rankChangeTweet.LeaderboardType)
        {
            case LeaderboardType.Residents:
                MenuManager.Instance.ShowMenu(SocialMenu.CreateForResidents(), MenuManager.MenuDisplayMode.Single);
                break;
            case LeaderboardType.Tourists:
                MenuManager.Instance.ShowMenu(SocialMenu.CreateForTourists(), MenuManager.MenuDisplayMode.Single);
                break;
        }
        Hide();
    }
}
