/// <summary>
/// How rare a crop is (crops table, column 3).
/// </summary>
public enum PlotRarity
{
    Common,
    Uncommon,
    Rare,
    Legendary
}
