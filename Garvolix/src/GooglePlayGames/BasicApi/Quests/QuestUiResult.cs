namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// An enumeration of possible results from using the Quests UI.
    /// </summary>
    public enum QuestUiResult
    {
        /// <summary>
        /// Indicates a user has accepted a quest. The UI displays a
        /// "Start Quest" button when a quest is presented to a user.  The
        /// callback provided in
        /// <see cref="T:IQuestManager.ShowQuestUI"/> passes in the quest
        /// that was accepted in the IQuest parameter of the callback.
        /// </summary>
        UserRequestsQuestAcceptance = 0,

        /// <summary>
        /// Indicates the will to claim a milestone. The UI displays a
        /// "Claim" button when a milestone is presented to a user. The
        /// callback provided in
        /// <see cref="T:IQuestManager.ShowQuestUI"/> passes in the quest
        /// that was accepted in the IQuest parameter of the callback and
        /// the claimable milestone in the IQuestMilestone parameter of the
        /// callback.
        /// </summary>
        UserRequestsMilestoneClaiming = 1,

        /// <summary>
        /// Bad input.
        /// </summary>
        BadInput = 2,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError = 3,

        /// <summary>
        /// The user cancelled the quest UI.
        /// </summary>
        UserCanceled = 4,

        /// <summary>
        /// Not authorized to use the Quests UI or the user revoked
        /// permissions to use the Quests UI.
        /// </summary>
        NotAuthorized = 5,

        /// <summary>
        /// The version of the application is not the current one.
        /// </summary>
        VersionUpdateRequired = 6,

        /// <summary>
        /// A timeout occurred while processing the Quests UI.
        /// </summary>
        Timeout = 7,

        /// <summary>
        /// Some UI is already showing. Returned when the Quests UI is called
        /// when another UI flow is already being presented.  This could be
        /// selecting an achievement, a leaderboard or the quest UI.
        /// <see cref="T:IPlayGamesClient.GetAchievementsUI"/>,
        /// <see
        /// cref="T:IPlayGamesClient.GetLeaderboardUI(System.String)"/>
        /// and
        /// <see cref="T:IQuestManager.ShowQuestUI"/>.
        /// </summary>
        UiBusy = 8
    }
}
