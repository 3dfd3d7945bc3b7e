/// <summary>
/// Achievement states; InProgress is 0, so default-initialized values start there.
/// </summary>
public enum AchievementPhase
{
    InProgress = 0,
    ReadyToCollect,
    Completed,
}
