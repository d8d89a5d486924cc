// Stand-in for TrackedBundleVersion, the class a build step generates with the build's version:
// Current.version is the application's version (Application.version).
using UnityEngine;

public class TrackedBundleVersionInfo
{
    public readonly string version;

    public TrackedBundleVersionInfo(string version)
    {
        this.version = version;
    }
}

public class TrackedBundleVersion
{
    public static TrackedBundleVersionInfo Current
    {
        get { return new TrackedBundleVersionInfo(Application.version); }
    }
}
