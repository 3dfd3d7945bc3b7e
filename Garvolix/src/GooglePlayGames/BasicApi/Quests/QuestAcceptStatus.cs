namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// The status of accepting a given quest. <see cref="IQuest"/>
    /// </summary>
    public enum QuestAcceptStatus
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
        /// The quest is no longer available for completion.
        /// </summary>
        QuestNoLongerAvailable = 5,

        /// <summary>
        /// The user has attempted to accept a quest before its start date.
        /// </summary>
        QuestNotStarted = 6,
    }
}
