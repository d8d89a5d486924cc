/// <summary>
/// Where in the game a rewarded ad is shown; any stands for every placement (goals).
/// </summary>
public enum AdPlacement
{
    any,
    welcome,
    sun,
    cloud,
    tractor,
    payday
}
