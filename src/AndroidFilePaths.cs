using System.IO;
using UnityEngine;

/// <summary>
/// Where older builds kept the save on external storage. InitializerInstaller copies a save found
/// there into the current location.
/// </summary>
public static class AndroidFilePaths
{
    public static string GetExternalSavePath()
    {
        return Path.Combine(Application.persistentDataPath, "external");
    }
}
