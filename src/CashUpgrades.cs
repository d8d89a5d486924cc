/*
 * Holds every upgrade item sorted by price together with an id lookup, and turns saved JSON id
 * lists back into items. parse reads the global upgrades from the "cash_upgrades" resource, adds
 * the plot upgrades and sorts them all by price, lowest first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Big;

public class CashUpgrades
{
    public List<UpgradeItem> levels;
    public Dictionary<String, UpgradeItem> IdToItem = new Dictionary<string, UpgradeItem>();

    public CashUpgrades(List<UpgradeItem> levels)
    {
        this.levels = levels;

        // If two items share an id, the later one replaces the earlier one in the lookup.
        levels.ToList().ForEach(l => IdToItem[l.id] = l);
    }

    public List<UpgradeItem> JSONToCashUpgrades(JSONObject obj)
    {
        List<UpgradeItem> result = new List<UpgradeItem>();
        for (int i = 0; i < obj.Count; i++)
        {
            // An unknown id throws a KeyNotFoundException, which is logged and skipped, so the
            // result can be shorter than obj.
            try
            {
                UpgradeItem item = this.IdToItem[obj[i].str];
                result.Add(item);
            }
            catch (Exception e)
            {
                Debuggable.debug(this, "Tried to get CashUpgradeItem for " + obj[i] + ": " + e);
            }
        }

        return result;
    }

    public static CashUpgrades parse(PlotDatas PlotDatas)
    {
        List<UpgradeItem> levels = parseGlobal();
        levels.AddRange(PlotUpgrades.parseAll(PlotDatas));
        levels.Sort((s1, s2) => s1.price.CompareTo(s2.price));

        return new CashUpgrades(levels);
    }

    public static List<UpgradeItem> parseGlobal()
    {
        // Skips the first two rows. Column 0 becomes the id after "player__", column 1 the price,
        // and column 2 a cash booster.
        var upgradeLines = TSVParser.parser.parseResource("cash_upgrades").Skip(2);
        return upgradeLines.Select(line => new UpgradeItem("player__" + line[0], BigDouble.Parse(line[1]), Booster.parseBooster(line[2], global::BoosterCurrency.currencyCash))).ToList();
    }
}
