/// <summary>
/// Who sent a gift: a friend, or the game itself.
/// </summary>
public enum GiftSenderType
{
    FBFriend,
    Dev
}
