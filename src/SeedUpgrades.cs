/*
 * Builds the seed upgrade catalog from two tables. "seedUpgrades2" holds player-wide items whose
 * ids get the "player_" prefix. "seedUpgrades" holds per-plot items, with one price column and one
 * booster column for each building. All items are sorted by price and indexed by id, and
 * JSONToSeedUpgrades maps a saved list of ids back to items.
 */
using System.Collections.Generic;
using System.Linq;
using Big;

public class SeedUpgrades
{
	public List<UpgradeItem> levels;
	public Dictionary<string, UpgradeItem> IdToItem = new Dictionary<string, UpgradeItem>();

	public SeedUpgrades(List<UpgradeItem> levels)
	{
		this.levels = levels;
		// With duplicate ids, the later item replaces the earlier one in the map, but both stay in
		// levels.
		levels.ForEach( l => IdToItem[l.id] = l );
	}

	public List<UpgradeItem> JSONToSeedUpgrades(JSONObject obj)
	{
		List<UpgradeItem> upgrades = new List<UpgradeItem>();
		if (obj != null)
		{
			for (int i = 0; i < obj.Count; i++)
			{
				UpgradeItem item;
				// Ids not found in the catalog are skipped.
				if (IdToItem.TryGetValue(obj[i].str, out item))
					upgrades.Add(item);
			}
		}
		return upgrades;
	}

	public static SeedUpgrades parse( PlotDatas PlotDatas )
	{
		List<UpgradeItem> items = parseGlobal();
		items.AddRange(parsePlotSeeds(PlotDatas));
		items.Sort((s1,s2) => s1.price.CompareTo(s2.price));
		return new SeedUpgrades(items);
	}

	public static List<UpgradeItem> parsePlotSeeds( PlotDatas PlotDatas )
	{
		IEnumerable<string[]> contents = TSVParser.parser.parseResource("seedUpgrades");
		string[] buildingNames = contents.First().Skip(1).Where(n => n.Trim() != string.Empty).ToArray();

		// Skip(2) leaves out the building-name row and the row after it.
		IEnumerable<string[]> usableLines = contents.Skip(2);
		List<UpgradeItem> list = new List<UpgradeItem>();

		foreach (KeyValuePair<string, PlotData> entry in PlotDatas.NameToData) 
		{
			// Economy IDs are 1-based, so building k uses column 2k-1 for the price and 2k for the
			// booster. ID "3" gives index 2, which reads columns 5 and 6. A row with an empty
			// price cell gives no item for that plot.
			int buildingIndex = int.Parse( entry.Value.Economy.ID ) - 1;
			IEnumerable<UpgradeItem> items = usableLines.Where( line => line[buildingIndex * 2 + 1] != string.Empty ).Select(
				line => new UpgradeItem(entry.Key + "_" + line[0], BigDouble.Parse(line[buildingIndex * 2 + 1]), Booster.parseBooster(line[buildingIndex * 2 + 2], BoosterCurrency.currencySeeds))
			);
			list.AddRange(items);
		}

		return list;
	}

	public static List<UpgradeItem> parseGlobal()
	{
		IEnumerable<string[]> contents = TSVParser.parser.parseResource("seedUpgrades2");
		// Price comes from column 1 and the booster from column 2; the first two rows are skipped.
		List<UpgradeItem> list = contents.Skip(2).Select(
			line => new UpgradeItem(UpgradeItem.GLOBAL_PREFIX + line[0], BigDouble.Parse(line[1]), Booster.parseBooster(line[2], BoosterCurrency.currencySeeds))
		).ToList();
		return list;
	}
}

public class UpgradeItem
{
	public const string GLOBAL_PREFIX = "player_";

	public string id;
	public BigDouble price;
	public Booster booster;

	public UpgradeItem(string id, BigDouble price, Booster booster)
	{
		this.id = id;
		this.price = price;
		this.booster = booster;
	}

	public string PlotKey()
	{
		return PlotData.NameKey(PlotName());
	}

	public string PlotName()
	{
		// Returns the text before the first underscore. A global id therefore yields "player", and
		// a plot name that contains an underscore would be cut.
		return id.Split(new char[]{'_'})[0];
	}

	public bool isGlobal()
	{
		return id.StartsWith(GLOBAL_PREFIX);
	}
}
