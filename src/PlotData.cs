/*
 * Loads crop definitions from the crops table and links each to a row of economy data, while
 * PlotDatas wraps the result as a name-keyed lookup with per-position queries. PlotDatas.parse
 * loads the economy list first, because each crop row refers to it by index.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class PlotData
{
    private const string CROPS_FILE = "crops";
    private const int DONT_USE_HEADER = 1;

    public string Name;
    public PlotEconomyData Economy;
    public int FarmPosition;

    public PlotRarity Rarity;

    public PlotData(
        string n,
        PlotEconomyData e,
        int position,
        PlotRarity r
    )
    {
        this.Name = n;
        this.Economy = e;
        this.FarmPosition = position;
        this.Rarity = r;
    }

    public static string NameKey(string plot)
    {
        // Builds a localization key, e.g. "Carrots" gives "Plots.Carrots".
        return "Plots." + plot;
    }

    public string NameKey()
    {
        return NameKey(this.Name);
    }

    public static Dictionary<string,PlotData> Parse(List<PlotEconomyData> pData)
    {
        var ingredientsRaw = TSVParser.parser.parseResource(CROPS_FILE).Skip(DONT_USE_HEADER);
        // Column 1 is a 1-based index into the economy list, so "3" picks pData[2]; 0 or a value
        // past the list throws.
        var ingredientsList = ingredientsRaw.Select(line => new PlotData(
            line[0],
            pData[int.Parse(line[1])-1],
            int.Parse(line[2]),
            parsePlotRarity(line[3])
        ));

        // Duplicate crop names make ToDictionary throw ArgumentException.
        return ingredientsList.ToDictionary(t=>t.Name, t=>t);
    }

    private static PlotRarity parsePlotRarity(string r)
    {
        // Enum.Parse here is case-sensitive and throws ArgumentException for an unknown rarity
        // name.
        return (PlotRarity) Enum.Parse(typeof(PlotRarity), r);
    }
}

public class PlotDatas
{
    public Dictionary<string, PlotData> NameToData = new Dictionary<string, PlotData>();

    public PlotDatas(Dictionary<string, PlotData> data)
    {
        this.NameToData = data;
    }

    public static PlotDatas parse()
    {
        var datas = PlotData.Parse(PlotEconomyData.parse());
        return new PlotDatas(datas);
    }

    public List<string> getPlotNamesForPosition(int pos)
    {
        var names = new List<string>();
        // Result order follows dictionary enumeration; the list is empty when no plot has that
        // position.
        foreach(var entry in this.NameToData)
        {
            if (entry.Value.FarmPosition == pos)
            {
                names.Add(entry.Value.Name);
            }
        }
        return names;
    }

    public string getDefaultPlotNameForPosition(int pos)
    {
        switch (pos)
        {
            case 1: return "Carrots";
            case 2: return "Cows";
            case 3: return "Pigs";
            case 4: return "Strawberries";
            case 5: return "Blueberries";
            case 6: return "Corn";
            case 7: return "Potatoes";
            case 8: return "Chicken";
            case 9: return "Raspberries";
            // Any position outside 1 to 9 falls back to Carrots.
            default: return "Carrots";
        }
    }

    public bool isDefaultPlot(string plot)
    {
        // An unknown plot name throws KeyNotFoundException.
        var plotData = NameToData[plot];
        if (getDefaultPlotNameForPosition(plotData.FarmPosition) == plotData.Name)
        {
            return true;
        }

        return false;
    }
}
