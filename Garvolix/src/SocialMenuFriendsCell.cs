/*
 * Extends the base social cell with a second label for total worth. Friend rows fill it from the
 * friend's data, and the pinned player cell fills it from the local game state, before the base
 * initializer sets everything else.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SocialMenuFriendsCell : SocialMenuCell
{
    [SerializeField] protected Text secondaryPointsLabel;

    public override SocialMenuCell InitializeFriend(PlayerSocial friend, int rank, Sprite resourceIcon, Action<string> onVisitClicked)
    {
        // Shows worth beside residents. Set before the base call, which fills in the main points.
        secondaryPointsLabel.text = NanoText.ToShortNumberString(friend.Worth);
        return base.InitializeFriend(friend, rank, resourceIcon, onVisitClicked);
    }

    public override SocialMenuCell InitializePlayer(GameState state, Sprite resourceIcon, SocialMenu.SocialMenuCategory type)
    {
        // Worth shows here whatever the category, while the base call picks the main points by
        // category.
        secondaryPointsLabel.text = NanoText.ToShortNumberString(state.PlayerState.TotalPlayerWorth);
        return base.InitializePlayer(state, resourceIcon, type);
    }
}
