/// <summary>
/// Reward kinds valued 0–4, then AppOnBoardReward at 10, leaving 5–9 unassigned.
/// </summary>
public enum FyberRewardType
{
    GemsReward = 0,
    MarketRefresh = 1,
    BillboardReward = 2,
    ZeppelinReward = 3,
    IapMenuReward = 4,
    AppOnBoardReward = 10,
}
