/// <summary>
/// What an achievement counts; the achievements table writes it before the criteria.
/// </summary>
public enum AchievementType
{
    playerLevel,
    unlockFarmer,
    plantToAll,
    goldUpgrade,
    seedUpgrade,
    unlockPlot,
    harvest,
    farmEarnings
}
