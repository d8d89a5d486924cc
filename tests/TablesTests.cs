/*
 * Checks the bundled data tables through the game's own parsers. The constructor points
 * GAME_DATA_DIR at a per-instance temp folder, so any cache a test writes, as the bad-cell test
 * does through StringCache, lands there. Dispose clears the variable and deletes that folder
 * recursively. xUnit builds a new instance for each test, so every test gets its own folder.
 */
using System;
using System.IO;
using System.Linq;
using Big;
using Xunit;

// The tables in src/Resources, read through the game's own parsers. The cache that may override
// them lives in the data folder: a folder of the tests' own.
public class TablesTests : IDisposable
{
    /// <summary>
    /// The GUID suffix keeps parallel or repeated runs from sharing a folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());

    public TablesTests()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void CropsGiveEveryPositionItsDefaultCropAndAChoice()
    {
        var plots = PlotDatas.parse();
        for (int position = 1; position <= 9; position++)
        {
            // Each position from 1 to 9 must lead, through its default plot name, back to a plot
            // whose FarmPosition is that same number.
            Assert.Equal(position, plots.NameToData[plots.getDefaultPlotNameForPosition(position)].FarmPosition);
        }
        Assert.True(plots.getPlotNamesForPosition(1).Count > 1);
        Assert.Equal((BigDouble)0, plots.NameToData["Carrots"].Economy.IngredientUnlockPrice);
    }

    [Fact]
    public void MilestonesCoverEveryIngredient()
    {
        var milestones = Milestones.parse();
        Assert.All(PlotEconomyData.parse(), e => Assert.NotEmpty(milestones[e.ID].Levels));
    }

    [Fact]
    public void UpgradesParseSortedByPrice()
    {
        var plots = PlotDatas.parse();
        var cash = CashUpgrades.parse(plots).levels;
        var seeds = SeedUpgrades.parse(plots).levels;
        Assert.Contains(cash, u => u.isGlobal());
        Assert.Contains(seeds, u => u.isGlobal());
        // Zip pairs each upgrade with the next one. Prices 5, 5, 9 give the pairs (5,5) and (5,9),
        // both true, so equal prices pass.
        Assert.True(cash.Zip(cash.Skip(1), (a, b) => a.price <= b.price).All(x => x));
    }

    [Fact]
    public void XpLevelsStartAtZeroAndRise()
    {
        var levels = PlayerXpLevel.parseLevels();
        Assert.Equal(0, levels[0].level);
        Assert.True(levels.Zip(levels.Skip(1), (a, b) => a.level < b.level).All(x => x));
    }

    [Fact]
    public void PlayerGoalsHaveEveryGoalType()
    {
        var goals = PlayerGoalParser.ParseGoals().Values;
        foreach (PlayerGoalType type in Enum.GetValues(typeof(PlayerGoalType)))
        {
            // The none value must appear in no goal, and every other value must appear in at least
            // one.
            Assert.Equal(type != PlayerGoalType.none, goals.Any(g => g.Goal.Type == type));
        }
    }

    [Fact]
    public void ABadCellTakesTheParsersFallback()
    {
        // Builds a header plus nine rows whose second cell is "bad". The test then expects the
        // first entry's unlock price and initial profit to fall back to 1.
        new StringCache().Cache("Config/ingredients", "id\n" + string.Join("\n", Enumerable.Range(1, 9).Select(i => i + "\tbad\t4\t1.07\t\t1")));
        var first = PlotEconomyData.parse()[0];
        Assert.Equal((BigDouble)1, first.IngredientUnlockPrice);
        Assert.Equal((BigDouble)1, first.IngredientInitialProfit);
    }
}
