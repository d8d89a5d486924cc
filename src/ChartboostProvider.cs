/// <summary>
/// Chartboost. Its app id lives in the SDK's own configuration, not in GameSettings.
/// </summary>
public class ChartboostProvider : NetworkAdProvider
{
    public ChartboostProvider(GameSettings settings) : base(AdNetwork.Chartboost, string.Empty)
    {
    }
}
