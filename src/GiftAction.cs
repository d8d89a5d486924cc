/// <summary>
/// What a gift goal counts: gifts sent (Send, the default) or opened.
/// </summary>
public enum GiftAction
{
    Send,
    Open
}
