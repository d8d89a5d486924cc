/*
 * Holds per-ingredient unlock price, starting price, price multiplier, starting profit and base
 * time read from the ingredients table, together with that ingredient's Milestones, to which it
 * forwards every milestone query. parse loads all milestones first and attaches them to each row
 * by ingredient id.
 */
using Big;
using System.Linq;
using System.Collections.Generic;

public class PlotEconomyData
{
    public string ID;
    public BigDouble IngredientUnlockPrice;
    public BigDouble IngredientInitialPrice;
    public float IngredientPriceMultiplier;
    public BigDouble IngredientInitialProfit;
    public float IngredientInitialTime;
    public Milestones Milestones;

    public int CollectExperiencePoints;

    private const string INGREDIENTS = "ingredients";
    private const int DONT_USE_HEADER = 1;

    public PlotEconomyData(
        string id,
        BigDouble ingredientUnlockPrice,
        BigDouble initialPrice,
        float ingredientPriceMultiplier,
        BigDouble initialProfit,
        float initialTime,
        Milestones milestones
    )
    {
        this.ID = id;
        this.IngredientUnlockPrice = ingredientUnlockPrice;
        this.IngredientInitialPrice = initialPrice;
        this.IngredientPriceMultiplier = ingredientPriceMultiplier;
        this.IngredientInitialProfit = initialProfit;
        this.IngredientInitialTime = initialTime;
        this.Milestones = milestones;

        // Set to 1 for every ingredient; no column of the table feeds it.
        this.CollectExperiencePoints = 1;
    }

    public float CurrentMilestoneProfitMultiplier(float productionAmount)
    {
        return this.Milestones.CurrentMilestoneProfitMultiplier(productionAmount);
    }

    public float MilestonedProductionTime(float productionAmount)
    {
        // Scales the base time by the current milestone factor; e.g. a factor of 0.5 with an
        // initial time of 4 gives 2.
        return this.Milestones.CurrentMilestoneTimeMultiplier(productionAmount) * IngredientInitialTime;
    }

    public float NextMilestone(float productionAmount)
    {
        return this.Milestones.NextMilestone(productionAmount);
    }

    public float PreviousMilestone(float productionAmount)
    {
        return this.Milestones.PreviousMilestone(productionAmount);
    }

    public static List<PlotEconomyData> parse()
    {
        var crops = TSVParser.parser.parseResource(INGREDIENTS).Skip(DONT_USE_HEADER);
        var milestones = global::Milestones.parse();

        // Rows keep file order, which PlotData.Parse relies on through its 1-based index into this
        // list.
        return crops.Select(ingredient => toPlotData(ingredient, milestones) ).ToList();
    }

    static  PlotEconomyData toPlotData(string[] ingredient, Dictionary<string, Milestones> milestones)
    {
        var ingredientId = ingredient[0];
        // Reads column 0 directly, so an id with no milestone entry throws KeyNotFoundException
        // before any column fallback applies.
        var ingredientMilestones = milestones[ingredientId];

        return new PlotEconomyData(
            TSVExtracting.asString(ingredient, 0, _=>"1"), //id
            TSVExtracting.asBigDouble(ingredient, 1, _=>(BigDouble)1L), //priceUnlock
            TSVExtracting.asBigDouble(ingredient, 2, _=>(BigDouble)1L), //priceStart
            TSVExtracting.asFloat(ingredient, 3, _=>1f), //priceMultiplier
            TSVExtracting.asBigDouble(ingredient, 4, _=>(BigDouble)1L), //profitStart
            TSVExtracting.asFloat(ingredient, 5, _=>1f), //timeRaw
            ingredientMilestones
        );
    }
}
