/// <summary>
/// How gifts were opened.
/// </summary>
public enum GiftOpenType
{
    None,
    OpenAll,
    OpenOne
}
