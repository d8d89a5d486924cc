/// <summary>
/// Facebook Audience Network, with the placement id from GameSettings.
/// </summary>
public class FacebookProvider : NetworkAdProvider
{
    public FacebookProvider(GameSettings settings) : base(AdNetwork.Facebook, settings.FBAudienceNetworkID)
    {
    }
}
