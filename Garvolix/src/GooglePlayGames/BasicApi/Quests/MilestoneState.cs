namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// The state of a single milestone.
    /// </summary>
    public enum MilestoneState
    {
        /// <summary>
        /// Indicates that finishing this milestone is not required in order
        /// to complete its associated quest.
        /// </summary>
        NotStarted = 1,

        /// <summary>
        /// Indicates that this milestone has not yet been completed.
        /// </summary>
        NotCompleted = 2,

        /// <summary>
        /// Indicates the user completed the milestone, but has not claimed
        /// it with QuestClaimMileStone.
        /// </summary>
        CompletedNotClaimed = 3,

        /// <summary>
        /// Indicates the user completed the milestone and claimed it
        /// the milestones rewards.
        /// </summary>
        Claimed = 4
    }
}
