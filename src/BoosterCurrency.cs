/// <summary>
/// The currency an upgrade is bought with.
/// </summary>
public enum BoosterCurrency
{
    currencyCash,
    currencySeeds
}
