/*
 * Leaderboard cell for the Activity tab that writes a "last seen" phrase from the row's Points,
 * which it subtracts from NanoTime.CurrentTime as a time stamp.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SocialMenuActivityCell : SocialMenuCell
{
    [SerializeField] protected Text descriptionLabel;

    public override SocialMenuCell InitializeLeaderboard(LeaderboardItem item, Sprite resourceIcon, Action<string> onVisitClicked)
    {
        descriptionLabel.text = LastActivityString((int)(NanoTime.CurrentTime - item.Points));

        return base.InitializeLeaderboard(item, resourceIcon, onVisitClicked);
    }

    /// <summary>
    /// The math treats diff as seconds, and the largest non-zero unit wins. Examples: 120 gives
    /// "under 5 minutes", 7260 gives "2 hours" and 90000 gives "1 day".
    /// </summary>
    private static string LastActivityString(int diff)
    {
        var lastActive = string.Empty;

        if (diff < 300)
        {
            lastActive = "under 5 minutes";
        }
        else
        {
            var minutes = (diff / 60) % 60;
            var hours = (diff / 3600) % 24;
            var days = diff / (3600 * 24);

            if (days > 0)
            {
                lastActive = days == 1 ? days + " day" : days + " days";
            }
            else if (hours > 0)
            {
                lastActive = hours == 1 ? hours + " hour" : hours + " hours";
            }
            else if (minutes > 0)
            {
                lastActive = minutes + " minutes";
            }
        }

        return string.Format("last seen <color=#FFE452FF><b>{0}</b></color> ago", lastActive);
    }

    /// <summary>
    /// For the local player, the description shows GetPointsFromGameState, which returns "Active"
    /// for this tab.
    /// </summary>
    public override SocialMenuCell InitializePlayer(GameState state, Sprite resourceIcon, SocialMenu.SocialMenuCategory type)
    {
        descriptionLabel.text = GetPointsFromGameState(state, type);
        return base.InitializePlayer(state, resourceIcon, type);
    }
}
