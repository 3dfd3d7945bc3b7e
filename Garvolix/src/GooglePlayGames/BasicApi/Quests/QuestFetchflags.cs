/*
 * Bit flags choosing which quests to fetch. They combine with OR, and All (-1) sets every bit.
 */
namespace GooglePlayGames.BasicApi.Quests
{
    using System;

    [Flags]
    public enum QuestFetchFlags
    {
        Upcoming = 1,
        Open = 2,
        Accepted = 4,
        Completed = 8,
        CompletedNotClaimed = 16,
        Expired = 32,
        EndingSoon = 64,
        Failed = 128,
        All = -1
    }
}
