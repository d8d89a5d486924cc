using System.Collections.Generic;
using System.Linq;
using Zenject;

/// <summary>
/// Texts from the "strings" table: a header row "key" followed by one column per language name,
/// then one row per key. The player's Language picks the column; no language, or one the table
/// lacks, gives English, as does a key without a text in that language.
/// </summary>
public class LocalizationService
{
    public const string STRINGS_FILE = "strings";
    public const string DEFAULT_LANGUAGE = "English";

    [Inject]
    private BaseData data;

    private List<string> languages;
    private Dictionary<string, string[]> rows;

    [Inject]
    void Init()
    {
        var table = TSVParser.parser.parseResource(STRINGS_FILE);
        languages = table.First().ToList();
        rows = table.Skip(1).ToDictionary(row => row[0], row => row);
    }

    /// <summary>
    /// The key's text in the player's language, with args put in its {0}, {1}... places. Throws
    /// KeyNotFoundException for a key the table lacks.
    /// </summary>
    public string Text(string key, params object[] args)
    {
        string[] row;
        if (!rows.TryGetValue(key, out row))
        {
            throw new KeyNotFoundException("No text for key " + key);
        }
        int col = column();
        string text = col < row.Length && row[col] != string.Empty ? row[col] : row[languages.IndexOf(DEFAULT_LANGUAGE)];
        // Without args the text is given as written, so a text with a {0} place still shows.
        return args.Length == 0 ? text : string.Format(text, args);
    }

    private int column()
    {
        int col = string.IsNullOrEmpty(data.Language) ? -1 : languages.IndexOf(data.Language);
        return col > 0 ? col : languages.IndexOf(DEFAULT_LANGUAGE);
    }
}
