/*
 * One row of the social list, filled from a leaderboard row, a friend entry or the local game
 * state, with each path setting the name, points, rank, icon and avatar. Rows for other players
 * share InitializeSocial, which also wires the visit button to the callback passed in by the menu.
 * Subclasses override the Initialize methods to add fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SocialMenuCell : MonoBehaviour
{
    [SerializeField] protected Text cityNameLabel;
    [SerializeField] protected Text pointsLabel;
    [SerializeField] protected Text rankLabel;
    [SerializeField] protected RawImage avatarImage;
    [SerializeField] protected Image leaderboardTypeIcon;

    [SerializeField] protected Button visitButton;

    /// <summary>
    /// Every Initialize path sets this. The menu matches it to find the player's rank, and visits
    /// pass it on.
    /// </summary>
    [HideInInspector] public string Username;

    [HideInInspector] protected Action<string> attemptVisitAction;

    /// <summary>
    /// Clones this template inactive under the same parent, keeping local layout, so the menu can
    /// configure the clone before showing it.
    /// </summary>
    public SocialMenuCell Duplicate()
    {
        var instance = Instantiate(this);
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(transform.parent, false);

        return instance;
    }

    /// <summary>
    /// Shows Rank plus one, so a Rank of 4 displays as "5.".
    /// </summary>
    public virtual SocialMenuCell InitializeLeaderboard(LeaderboardItem item, Sprite resourceIcon, Action<string> onVisitClicked)
    {
        InitializeSocial(item.Player, item.Rank + 1, onVisitClicked);

        pointsLabel.text = NanoText.ToShortNumberString(item.Points);
        leaderboardTypeIcon.sprite = resourceIcon;

        return this;
    }

    public virtual SocialMenuCell InitializeFriend(PlayerSocial friend, int rank, Sprite resourceIcon, Action<string> onVisitClicked)
    {
        InitializeSocial(friend, rank, onVisitClicked);
        
        pointsLabel.text = NanoText.ToShortNumberString(friend.Residents);
        leaderboardTypeIcon.sprite = resourceIcon;

        return this;
    }

    /// <summary>
    /// Row for the local player. Its rank stays blank until SetRank is called from the list
    /// position or the leaderboard search.
    /// </summary>
    public virtual SocialMenuCell InitializePlayer(GameState state, Sprite resourceIcon, SocialMenu.SocialMenuCategory type)
    {
        Username = GameController.Instance.ELVIVEXGameBridge.Username;
        cityNameLabel.text = state.CityState.CityName;
        pointsLabel.text = GetPointsFromGameState(state, type);
        rankLabel.text = string.Empty;
        leaderboardTypeIcon.sprite = resourceIcon;

        AvatarGenerator.CreateAsync(avatarImage, state.PlayerState.AvatarLook);

        return this;
    }

    public void SetRank(int rank)
    {
        rankLabel.text = rank + ".";
    }

    protected void InitializeSocial(PlayerSocial player, int rank, Action<string> onVisitClicked)
    {
        Username = player.Username;
        gameObject.name = Username;
        attemptVisitAction = onVisitClicked;
        
        cityNameLabel.text = string.IsNullOrEmpty(player.CityName) ? "My City" : player.CityName;

        SetRank(rank);

        // Listeners are cleared first because cells are reused; without this, each
        // reinitialization would add another handler. The button hides for the city being visited
        // and for the player's own row.
        visitButton.onClick.RemoveAllListeners();
        visitButton.onClick.AddListener(OnVisitClicked);
        visitButton.gameObject.SetActive(GameController.Instance.VisitManager.VisitUsername != player.Username
                                         && GameController.Instance.ELVIVEXGameBridge.Username != player.Username);

        AvatarGenerator.CreateAsync(avatarImage, CharacterLook.GetLookOrDefault(player.Look));
    }

    /// <summary>
    /// Friends shows residents, matching InitializeFriend. Activity shows a fixed word, and any
    /// unlisted category yields an empty string.
    /// </summary>
    protected string GetPointsFromGameState(GameState state, SocialMenu.SocialMenuCategory type)
    {
        switch (type)
        {
            case SocialMenu.SocialMenuCategory.Likes:
                return NanoText.ToShortNumberString(state.CityState.NumOfLikes);
            case SocialMenu.SocialMenuCategory.Residents:
                return NanoText.ToShortNumberString(state.CityState.Residents);
            case SocialMenu.SocialMenuCategory.Wealth:
                return NanoText.ToShortNumberString(state.PlayerState.TotalPlayerWorth);
            case SocialMenu.SocialMenuCategory.Tourists:
                return NanoText.ToShortNumberString(state.CityState.LimitedTourists);
            case SocialMenu.SocialMenuCategory.Friends:
                return NanoText.ToShortNumberString(state.CityState.Residents);
            case SocialMenu.SocialMenuCategory.Activity:
                return "Active";
        }

        return string.Empty;
    }

    protected void OnVisitClicked()
    {
        attemptVisitAction(Username);
    }
}
