/// <summary>
/// The ad providers; the names are the captions of the debug menu's network dropdown.
/// </summary>
public enum AdNetwork
{
    UnityAds,
    AdColony,
    AppLovin,
    Chartboost,
    Vungle,
    Facebook
}
