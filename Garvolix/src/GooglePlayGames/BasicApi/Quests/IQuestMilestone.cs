namespace GooglePlayGames.BasicApi.Quests
{
    using System;

    /// <summary>
    /// A Milestone refers to a more granular accomplishment of a part of a quest.
    /// Each quest may have multiple milestones that the user must accomplish.
    /// </summary>
    [Obsolete("Quests are being removed in 2018.")]
    public interface IQuestMilestone
    {
        /// <summary>
        /// Gets the milestone identifier.
        /// </summary>
        /// <value>The (globally unique) identity of this milestone.</value>
        string Id { get; }

        /// <summary>
        /// Gets the event identifier.
        /// </summary>
        /// <value>
        /// The identifier of the event that must occur in order to trigger
        /// progress in this milestone.
        /// </value>
        string EventId { get; }

        /// <summary>
        /// Gets the quest identifier.
        /// </summary>
        /// <value>Identifier of the quest this milestone is a part of.</value>
        string QuestId { get; }

        /// <summary>
        /// Gets the current count of event occurrences.
        /// </summary>
        /// <value>The current count of event occurrence.</value>
        ulong CurrentCount { get; }

        /// <summary>
        /// Gets the count for the milestone to be complete.
        /// </summary>
        /// <value>The target count.</value>
        ulong TargetCount { get; }

        /// <summary>
        /// Gets the completion reward data.
        /// </summary>
        /// <value>
        /// The data representing the reward for completion of this milestone. The
        /// format of the data is defined by the game, and is not governed by the Play Games
        /// Services APIs.
        /// </value>
        byte[] CompletionRewardData { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state see <see cref="MilestoneState"/>.</value>
        MilestoneState State { get; }
    }
}
