namespace GooglePlayGames.BasicApi.Quests
{
    using System;

    /// <summary>
    /// A quest.
    /// </summary>
    public interface IQuest
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID, which serves as a unique identifier for this quest.</value>
        string Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name of the quest, localized according to the player's locale.</value>
        string Name { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description of the quest, describing what the user is required
        /// to do to complete the quest, localized according to the player's locale.
        /// </value>
        string Description { get; }

        /// <summary>
        /// Gets a high-resolution banner image URL for this quest. May be a data URI.
        /// </summary>
        /// <value>The high-res image URL to the quest's banner.</value>
        string BannerUrl { get; }

        /// <summary>
        /// Gets an icon image URL for this quest. May be a data URI.
        /// </summary>
        /// <value>The image URL for the quest's icon.</value>
        string IconUrl { get; }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>The time the quest went active, based on Coordinated Universal Time (UTC).</value>
        DateTime StartTime { get; }

        /// <summary>
        /// Gets the expiration time.
        /// </summary>
        /// <value>
        /// The time the quest expired, based on Coordinated Universal Time (UTC).
        /// </value>
        DateTime ExpirationTime { get; }

        /// <summary>
        /// Gets the accepted time.
        /// </summary>
        /// <value>
        /// The time the player accepted the quest, based on Coordinated Universal Time (UTC).
        /// </value>
        DateTime? AcceptedTime { get; }

        /// <summary>
        /// Gets the milestone.
        /// </summary>
        /// <value>
        /// The next unclaimed milestone in this quest, if this quest has already
        /// been accepted. There may only be one such
        /// Milestone per quest at any point in time. The available Milestone
        /// may change when the player claims a Milestone.
        /// </value>
        [Obsolete("Quests are being removed in 2018.")]
        IQuestMilestone /*Nullable*/ Milestone { get; }

        /// <summary>
        /// Gets the current state of the quest.
        /// </summary>
        /// <value>The state the quest. See <see cref="QuestState"/></value>
        QuestState State { get; }
    }
}
