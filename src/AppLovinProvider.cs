/// <summary>
/// AppLovin. Its SDK key lives in the SDK's own configuration, not in GameSettings.
/// </summary>
public class AppLovinProvider : NetworkAdProvider
{
    public AppLovinProvider(GameSettings settings) : base(AdNetwork.AppLovin, string.Empty)
    {
    }
}
