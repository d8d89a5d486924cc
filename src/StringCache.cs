using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the remote configs ("Settings", "Config/&lt;table&gt;") between scenes and launches: the
/// loading scene writes them, later scenes read them. Each key is a file under
/// &lt;persistentDataPath&gt;/StringCache, so every instance, new or injected, sees the same cache.
/// </summary>
public class StringCache
{
    static string root()
    {
        return Path.Combine(Application.persistentDataPath, "StringCache");
    }

    /// <summary>
    /// The cached text, or null when the key is not cached.
    /// </summary>
    public string Get(string key)
    {
        string path = Path.Combine(root(), key);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public void Cache(string key, string value)
    {
        string path = Path.Combine(root(), key);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, value);
    }

    public void Empty()
    {
        if (Directory.Exists(root()))
        {
            Directory.Delete(root(), true);
        }
    }
}
