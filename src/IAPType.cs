/// <summary>
/// Store product kind: bought again and again, or once for good.
/// </summary>
public enum IAPType
{
    consumable,
    durable
}
