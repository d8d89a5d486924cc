using Zenject;

/// <summary>
/// Starts install attribution with the game's AppsFlyer app id once the scene is installed.
/// </summary>
public class AppsFlyerRunner : IInitializable
{
    [Inject]
    private GameSettings settings;

    public void Initialize()
    {
        AppsFlyer.setAppID(settings.AppsFlyerAppId);
        AppsFlyer.trackAppLaunch();
    }
}
