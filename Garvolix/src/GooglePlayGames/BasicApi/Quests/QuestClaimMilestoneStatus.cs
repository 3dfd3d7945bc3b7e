namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Status codes returned when processing requests to complete quests via
    /// the QuestManager. <see cref="PlayGamesQuestManager"/>
    /// </summary>
    public enum QuestClaimMilestoneStatus
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Bad input.
        /// </summary>
        BadInput = 1,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError = 2,

        /// <summary>
        /// The user is not authorized to accept the quest.
        /// </summary>
        NotAuthorized = 3,

        /// <summary>
        /// A timeout occurred while processing the request.
        /// </summary>
        Timeout = 4,

        /// <summary>
        /// The reward was already claimed by the player.
        /// </summary>
        MilestoneAlreadyClaimed = 5,

        /// <summary>
        /// The claim failed.
        /// </summary>
        MilestoneClaimFailed = 6
    }
}
