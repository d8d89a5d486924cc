/*
 * Reads experience thresholds and title keys from the player_xp table, one level per row after the
 * header, in file order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerXpLevel
{
    private const string XP_FILE = "player_xp";
    private const int DONT_USE_HEADER = 1;

    public long level;
    public string titleKey;

    public PlayerXpLevel(long level, string titleKey)
    {
        this.level = level;
        this.titleKey = titleKey;
    }

    public static List<PlayerXpLevel> parseLevels()
    {
        var xpLinesRaw = TSVParser.parser.parseResource(XP_FILE).Skip(DONT_USE_HEADER);
        // Column 0 is the threshold, read with long.Parse, which throws on a non-numeric cell;
        // column 1 is the title key.
        var xpLinesParsed = xpLinesRaw.Select(xp =>
            new PlayerXpLevel(long.Parse(xp[0]), xp[1])
        );
        return xpLinesParsed.ToList();
    }
}
