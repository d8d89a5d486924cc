/// <summary>
/// What an upgrade or milestone booster changes.
/// </summary>
public enum BoosterType
{
    profit,
    addToStack,
    unlockFarmer,
    cutPrice,
    cutTime,
    seedBoost
}
