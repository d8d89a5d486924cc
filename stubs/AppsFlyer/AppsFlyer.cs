// Stand-in for the AppsFlyer attribution SDK's Unity plug-in (its static AppsFlyer class): it
// keeps the app id it was given and counts the app launches reported, and sends nothing.
public static class AppsFlyer
{
    public static string AppId { get; private set; }
    public static int LaunchesTracked { get; private set; }

    public static void setAppID(string appId)
    {
        AppId = appId;
    }

    public static void trackAppLaunch()
    {
        LaunchesTracked++;
    }
}
