/*
 * Builds each plot's upgrade list from the tab-separated "upgrades" resource, where a plot's
 * columns are chosen by its economy ID.
 */
using System.Collections.Generic;
using System.Linq;

public class PlotUpgrades {
	public PlotUpgrades() {}

	public static Dictionary<string, List<UpgradeItem>> parse(PlotDatas plotDatas) {
		IEnumerable<string[]> parsed = TSVParser.parser.parseResource("upgrades");
		string[] upgradeNames = parsed.First().Skip(1).Where(n => n.Trim() != string.Empty).ToArray();
		// The first two rows are headers; each remaining row is one upgrade shared across plots.
		IEnumerable<string[]> upgradePriceRows = parsed.Skip(2);
		Dictionary<string, List<UpgradeItem>> plotUpgradePrices = new Dictionary<string, List<UpgradeItem>>();
		foreach (var entry in plotDatas.NameToData) {
			int i = int.Parse(entry.Value.Economy.ID);
			// For ID i, a row counts if column 2i is non-empty; toUpgradeItem gets i-1 and reads
			// price at 2i-1 and booster at 2i, so ID 2 reads columns 3 and 4.
			var upgrades = upgradePriceRows.Where(line => line[i * 2] != string.Empty).Select(line => toUpgradeItem(entry.Key, line, (i - 1))).ToList();
			plotUpgradePrices.Add(entry.Key, upgrades);
		}
		return plotUpgradePrices;
	}
	static UpgradeItem toUpgradeItem(string name, string[] line, int i) {
		return new UpgradeItem(name + "_" + line[0], Big.BigDouble.Parse(line[i * 2 + 1]), Booster.parseBooster(line[i * 2 + 2], BoosterCurrency.currencyCash));
	}
	public static List<UpgradeItem> parseAll(PlotDatas plotDatas) {
		return parse(plotDatas).Values.SelectMany(levels => levels).ToList();
	}
}
