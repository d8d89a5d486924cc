/// <summary>
/// Kinds of player goal (playerGoals table, first part of column 0).
/// </summary>
public enum PlayerGoalType
{
    none,
    currency,
    watchAd,
    gift,
    plant,
    upgrade,
    objectClick,
    prestige,
    levelUp,
    unlockPlot,
    chooseCrop
}
