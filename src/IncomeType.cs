/// <summary>
/// Where a gain comes from. Any (0) is what a goal without a source= word counts.
/// </summary>
public enum IncomeType
{
    Any,
    None,
    Plot,
    Sun,
    Iap,
    LevelUp,
    Prestige,
    Goal,
    Gift,
    Gachabox,
    DailyLogin,
    Debug,
    DuplicatePiece,
    GemShopPurchase,
    BoxAdChanceWatched,
    BoxGemPurchase,
    BoxHarvestSwipe
}
