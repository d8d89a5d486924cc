using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads the game's tab-separated tables. A table the loading scene cached from the remote config
/// ("Config/&lt;name&gt;" in StringCache) wins over the one shipped in Resources.
/// </summary>
public class TSVParser
{
    public static TSVParser parser = new TSVParser();

    /// <summary>
    /// Every non-blank line, header included, as its tab-separated cells ('\r' dropped). The
    /// result is a list, so callers may enumerate it more than once.
    /// </summary>
    public IEnumerable<string[]> parseResource(string name)
    {
        string text = new StringCache().Get("Config/" + name) ?? Resources.Load<TextAsset>(name).text;
        return text.Replace("\r", string.Empty)
            .Split('\n')
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Select(line => line.Split('\t'))
            .ToList();
    }
}
