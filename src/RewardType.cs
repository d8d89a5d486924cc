/// <summary>
/// What a reward gives; tables write it before the amount ("addToGemsX5").
/// </summary>
public enum RewardType
{
    none,
    addToCoins,
    addToSeeds,
    addToGems,
    addToExp,
    addToShoeboxes,
    addToHours,
    addToDays,
    addToTime,
    multiplyCoins,
    multiplySeeds,
    multiplySun,
    multiplyCloud,
    multiplyGlobal,
    shoeboxFromAdChanceTo,
    uniqueGachaPieces,
    randomGachaPieces,
    levelsToCrop
}
