/// <summary>
/// The settings every scene needs, implemented by GameSettings.
/// </summary>
public interface BaseSettings
{
    string ITimeServiceUrl { get; }
    bool IsDebug { get; }
}
