/// <summary>
/// How a gift was sent.
/// </summary>
public enum GiftSendType
{
    None,
    SendToOne,
    SendToAll,
    ReciprocatedFromOpenOne,
    ReciprocatedFromOpenAll
}
