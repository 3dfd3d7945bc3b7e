/*
 * Lists every achievement in the game state as a cell. Initialize copies and sorts the
 * achievements, then Init refreshes the achievement manager and clones a hidden template cell for
 * each entry in sorted order. Cells that are ready to collect move to the top, and each cell is
 * switched on through a short coroutine that delays only the first rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AchievementsMenu : BaseMenu, ILinkedMenu
{
    [SerializeField]
    private RectTransform contentTable;
    [SerializeField]
    private AchievementsMenuCell templateCell;

    private List<AchievementData> achievements;

    AchievementSorter sorter = new AchievementSorter();

    public static AchievementsMenu Create()
    {
        AchievementsMenu newMenu = BaseMenu.Load<AchievementsMenu>();
        return newMenu;
    }

    public ILinkedMenu CreateLinked()
    {
        return AchievementsMenu.Create();
    }

    protected override void Initialize()
    {
        achievements = new List<AchievementData>(GameState.Instance.TasksState.Achievements.Values);

        achievements.Sort(sorter);

        Init();
    }

    private void Init()
    {
        // The template stays hidden so only clones show, and the clones start inactive because
        // they copy its active state.
        templateCell.gameObject.SetActive(false);

        AchievementManager.Instance.UpdateAchievements();

        foreach (var achievement in achievements)
        {
            var newItem = Instantiate<AchievementsMenuCell>(templateCell);
            newItem.transform.SetParent(contentTable, false);
            newItem.InitWithAchievement(achievement);

            if (achievement.AchievementPhase == AchievementPhase.ReadyToCollect)
            {
                // Each ready cell moves to index 0 in turn, so several ready cells end up above
                // the rest in reverse sorted order.
                newItem.transform.SetSiblingIndex(0);
            }
            
            StartCoroutine(Activator(newItem));
        }
    }

    private IEnumerator Activator(AchievementsMenuCell cell)
    {
        // The coroutine runs up to its first yield inside the loop, so the index is read right
        // away. Cells in the first six rows appear after 0.1 s, and later ones are switched on at
        // once.
        if (cell.transform.GetSiblingIndex() < 6)
        {
            yield return new WaitForSeconds(0.1f);
        }
        cell.gameObject.SetActive(true);
    }

    private sealed class AchievementSorter : IComparer<AchievementData>
    {
        public int Compare(AchievementData first, AchievementData second)
        {
            // When exactly one of the two is Completed, the phases compare in ascending enum
            // order, and any other phase difference compares in descending order.
            if (first.AchievementPhase == AchievementPhase.Completed ^ second.AchievementPhase == AchievementPhase.Completed)
            {
                return first.AchievementPhase.CompareTo(second.AchievementPhase);
            }
            else if (first.AchievementPhase != second.AchievementPhase)
            {
                return second.AchievementPhase.CompareTo(first.AchievementPhase);
            }
            else
            {
                // Equal phases sort by progress fraction, highest first, so 3/4 (0.75) comes
                // before 1/2 (0.5). The float cast avoids integer division, which would make both
                // 0; equal fractions fall back to an ordinal name compare.
                float firstPercent = (float)first.CurrentLevelProgress / first.CurrentLevelRequirement;
                float secondPercent = (float)second.CurrentLevelProgress / second.CurrentLevelRequirement;

                if (firstPercent != secondPercent)
                {
                    return secondPercent.CompareTo(firstPercent);
                }
                else
                {
                    return string.Compare(first.Profile.Name, second.Profile.Name, System.StringComparison.Ordinal);
                }
            }
        }
    }
}
