/// <summary>
/// Mastery level of a crop card, in rising order (code compares and indexes by this order).
/// </summary>
public enum CardLevel
{
    Locked,
    Bronze,
    Silver,
    Gold,
    Platinum
}
