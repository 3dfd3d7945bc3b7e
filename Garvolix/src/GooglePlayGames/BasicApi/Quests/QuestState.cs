namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// A quest's state.
    /// </summary>
    public enum QuestState
    {
        /// <summary>
        /// The state is upcoming.
        /// </summary>
        Upcoming = 1,

        /// <summary>
        /// The state is open.
        /// </summary>
        Open = 2,

        /// <summary>
        /// Is a quest that has been accepted by the player.
        /// </summary>
        Accepted = 3,

        /// <summary>
        /// Was completed by the player.  Completion occurs when quest is
        /// completed all its milestones or the quest completion event
        /// occurs.  In the later case, the player will be awarded
        /// the rewards associated with completion of missing milestones
        /// preceding the quest completion event.
        /// </summary>
        Completed = 4,

        /// <summary>
        /// Quest ended without being completed in the defined time line.  This
        /// means the expiration time passed.
        /// </summary>
        Expired = 5,

        /// <summary>
        /// Indicates the quest failed after being accepted.  This could occur
        /// if the user abandoned the quest.
        /// </summary>
        Failed = 6
    }
}
