// Stand-in for the cross-promotion native bridge (XPromoPlugin): no other app of the studio is
// installed unless XPromoPlugin.InstalledApps says so; each open call is printed and reported as
// an action on XPromoActions.
using System;
using System.Collections.Generic;
using UniRx;

public class XPromoAction
{
    public string Action;
    public string Target;

    public Dictionary<string, string> asDictionary()
    {
        return new Dictionary<string, string> { { "Action", Action }, { "Target", Target } };
    }
}

public static class XPromoPlugin
{
    /// <summary>Codes (FA, BA, CA, SA) of the apps installed on the device.</summary>
    public static readonly HashSet<string> InstalledApps = new HashSet<string>();

    static readonly Subject<XPromoAction> actions = new Subject<XPromoAction>();

    public static IObservable<XPromoAction> XPromoActions
    {
        get { return actions; }
    }

    public static string installedApps()
    {
        return string.Join(",", InstalledApps);
    }

    public static bool checkForExternalApp(string code)
    {
        return InstalledApps.Contains(code);
    }

    public static void openAppOnDevice(string code)
    {
        report("openAppOnDevice", code);
    }

    public static void openURL(string url)
    {
        report("openURL", url);
    }

    public static void openAttributedAppStore(string code)
    {
        report("openAttributedAppStore", code);
    }

    static void report(string action, string target)
    {
        Console.WriteLine("[XPromo] " + action + " " + target);
        actions.OnNext(new XPromoAction { Action = action, Target = target });
    }
}
