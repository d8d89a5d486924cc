/// <summary>
/// Vungle, started with the Android app id from GameSettings.
/// </summary>
public class VungleAdProvider : NetworkAdProvider
{
    public VungleAdProvider(GameSettings settings) : base(AdNetwork.Vungle, settings.VungleAndroidAppId)
    {
    }
}
