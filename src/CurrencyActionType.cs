/// <summary>
/// What a currency goal counts: gains (Gain, the default) or spends, as amounts or as multiples of the balance.
/// </summary>
public enum CurrencyActionType
{
    Gain,
    Spend,
    MultiplySpend,
    MultiplyGain
}
