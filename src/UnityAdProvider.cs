/// <summary>
/// Unity Ads, started with the game id from GameSettings.
/// </summary>
public class UnityAdProvider : NetworkAdProvider
{
    public UnityAdProvider(GameSettings settings) : base(AdNetwork.UnityAds, settings.UnityAdsAppId)
    {
    }
}
