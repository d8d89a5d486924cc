/// <summary>
/// AdColony, started with the app id from GameSettings.
/// </summary>
public class AdColonyProvider : NetworkAdProvider
{
    public AdColonyProvider(GameSettings settings) : base(AdNetwork.AdColony, settings.AdColonyAppId)
    {
    }
}
