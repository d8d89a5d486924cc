using System;
using UnityEngine;

/// <summary>
/// Debug log lines tagged with the type of the object that writes them.
/// </summary>
public static class Debuggable
{
    public static void debug(this object context, string message)
    {
        Debug.Log("[" + context.GetType().Name + "] " + message);
    }

    public static void debug(this object context, string message, Exception e)
    {
        debug(context, message + " " + e);
    }

    /// <summary>
    /// For temporary log lines while a feature is worked on.
    /// </summary>
    public static void debugTMP(this object context, string message)
    {
        debug(context, "TMP " + message);
    }
}
