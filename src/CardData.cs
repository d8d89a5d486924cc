/*
 * Builds one card record per ingredient name, either fresh from plot data or parsed from a JSON
 * array. parseCurrent keeps the parsed cards whose names exist in the plot data and then appends
 * new cards for the plot names that are still missing. Card level, platinum level and unlocked
 * pieces are reactive, and a card's unlocked pieces are cleared whenever its level changes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UniRx;

public class CardData
{
	public string IngredientName = "Carrots";
	public ReactiveProperty<CardLevel> CardLevels = new ReactiveProperty<CardLevel>(CardLevel.Locked);
	public ReactiveProperty<int> PlatinumLevels = new ReactiveProperty<int>(0);
	public ReactiveProperty<CardLevel> AchievedLevel;
	public ReactiveCollection<int> UnlockedPieces = new ReactiveCollection<int>();

	public CardData()
	{
		// Any level change wipes the unlocked pieces, so callers must set the level before they
		// add pieces.
		CardLevels.Subscribe(_ => UnlockedPieces.Clear());

		// With zero or fewer platinum levels, the achieved level is the stored level stepped back
		// once (for example Silver gives Bronze, and Locked stays Locked); with any platinum level
		// it is Platinum.
		AchievedLevel = CardLevels.CombineLatest(PlatinumLevels, (l, pl) => pl <= 0 ? l.Previous() : CardLevel.Platinum)
			.ToReactiveProperty();
	}

	public static List<CardData> createDatas(PlotDatas plotDatas)
	{
		return createNonExisting(new List<CardData>(), plotDatas).ToList();
	}

	private static CardData createData(string name, PlotDatas plotDatas)
	{
		var cd = new CardData() {
			IngredientName = name,
		};
		PlotData plotData = plotDatas.NameToData [name];
		// Only the default plot for its farm position starts one level above Locked; every other
		// new card stays Locked.
		if (plotDatas.getDefaultPlotNameForPosition (plotData.FarmPosition) == name) {
			cd.CardLevels.Value = CardLevel.Locked.Next();
		}
		return cd;
	}

	public static IEnumerable<CardData> createNonExisting(IEnumerable<CardData> existing, PlotDatas PlotDatas)
	{
		// This is lazy, so createData runs only when the result is enumerated, and existing is
		// scanned once for each plot name.
		return PlotDatas.NameToData.Keys
			.Where(n => existing.FirstOrDefault(c => c.IngredientName == n) == null)
			.Select(n => createData(n, PlotDatas));
	}

	public static List<CardData> parseCurrent(PlotDatas PlotDatas, JSONObject obj)
	{
		var current = parseCurrentFromJson(PlotDatas, obj);
		return current.Concat(createNonExisting(current, PlotDatas)).ToList();
	}

	public static IEnumerable<CardData> parseCurrentFromJson(PlotDatas PlotDatas, JSONObject obj)
	{
		var all = JSONCardDatas(obj);
		var inDatas = PlotDatas.NameToData.Keys;
		return all.Where(item => inDatas.Contains(item.IngredientName));
	}

	public static List<CardData> JSONCardDatas(JSONObject obj)
	{
		return obj.list.Select(parseCardData).ToList();
	}

	static CardData parseCardData(JSONObject o)
	{
		var cd = new CardData() {
			IngredientName = o.asString("Name", () => "Unknown"),
		};
		// Enum.Parse throws when the stored string is not a CardLevel name, while a missing Level
		// key falls back to Locked.
		cd.CardLevels.Value = o.asCustom<CardLevel>("Level",
			f => parseCardLevel(f.str),
			() => CardLevel.Locked);
		cd.PlatinumLevels.Value = o.asInt("PlatinumLevel", () => 0);
		// The pieces go straight into cd.UnlockedPieces and the return value is discarded. This
		// must follow the level assignment, or the clearing subscription would remove them.
		o.asCustom<ReactiveCollection<int>>("Unlocked",
			f => parseUnlockedPieces(f, cd.UnlockedPieces),
			() => new ReactiveCollection<int>());
		return cd;
	}

	static CardLevel parseCardLevel(string level)
	{
		return (CardLevel)Enum.Parse(typeof(CardLevel), level);
	}

	static ReactiveCollection<int> parseUnlockedPieces(JSONObject obj, ReactiveCollection<int> target)
	{
		foreach (JSONObject child in obj.list) {
			// The JSON number is truncated to int.
			target.Add((int)child.n);
		}
		return target;
	}
}

public static class CardLevelExt
{
	/// <summary>
	/// Next and Previous index this array by the enum's integer value, clamped to 0 and 4. They
	/// therefore assume the enum values follow this order, so Platinum.Next stays Platinum.
	/// </summary>
	public static CardLevel[] AllLevels = new []{ CardLevel.Locked, CardLevel.Bronze, CardLevel.Silver, CardLevel.Gold, CardLevel.Platinum };

	public static CardLevel Next(this CardLevel current)
	{
		return AllLevels[Math.Min(AllLevels.Length - 1, (int)current + 1)];
	}

	public static CardLevel Previous(this CardLevel current)
	{
		return AllLevels[Math.Max(0, (int)current - 1)];
	}
}
