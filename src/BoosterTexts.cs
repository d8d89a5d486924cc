/*
 * Builds localized titles and descriptions for booster upgrades. The localization key is chosen
 * from the booster type and from whether the item is global or tied to a plot. getTitle and
 * getText send global items to the global variants; for plot items they first localize the plot
 * name and pass it as the first format argument. Profit and add-to-stack texts get the raw
 * multiplier, while discount and seed-boost texts get it as a rounded percentage. A type with no
 * key falls back to its enum name, with the plot name in front for plot items.
 */
using UnityEngine;
using Zenject;


class BoosterTexts
{
    [Inject]
    private LocalizationService localization;

    public string getTitle(UpgradeItem item)
    {
        if (item.isGlobal())
            return globalTitle(item.booster);

        return plotTitle(localization.Text(item.PlotKey()), item.booster);
    }

    public string plotTitle(string plot, Booster booster)
    {
        switch (booster.BoosterType)
        {
            case BoosterType.profit: return localization.Text("CODE.Booster.Plot.Profit.Title", plot);
            case BoosterType.addToStack: return localization.Text("CODE.Booster.Plot.AddToStack.Title", plot);
            case BoosterType.unlockFarmer: return localization.Text("CODE.Booster.Plot.UnlockAutomator.Title", plot);
            case BoosterType.cutPrice: return localization.Text("CODE.Booster.Plot.CutPrice.Title", plot);
            case BoosterType.cutTime: return localization.Text("CODE.Booster.Plot.CutTime.Title", plot);
            // Types with no plot title key, such as seedBoost, come out as the localized plot
            // name, a space and the enum name.
            default: return plot + " " + booster.BoosterType.ToString();
        }
    }

    public string plotText(string plot, Booster booster)
    {
        switch (booster.BoosterType)
        {
            case BoosterType.profit: return localization.Text("CODE.Booster.Plot.Profit.Text", plot, booster.Multiplier);
            case BoosterType.addToStack: return localization.Text("CODE.Booster.Plot.AddToStack.Text", plot, booster.Multiplier);
            // Unlocking an automator has no amount, so only the plot name is passed.
            case BoosterType.unlockFarmer: return localization.Text("CODE.Booster.Plot.UnlockAutomator.Text", plot);
            // The multiplier here is the fraction that remains, so the text shows the amount taken
            // off: 0.75 is shown as 25.
            case BoosterType.cutPrice: return localization.Text("CODE.Booster.Plot.CutPrice.Text", plot, toDiscountPercentage(booster.Multiplier));
            case BoosterType.cutTime: return localization.Text("CODE.Booster.Plot.CutTime.Text", plot, toDiscountPercentage(booster.Multiplier));
            default: return plot + " " + booster.BoosterType.ToString();
        }
    }

    public string globalTitle(Booster booster)
    {
        switch (booster.BoosterType)
        {
            case BoosterType.profit: return localization.Text("CODE.Booster.Global.Profit.Title");
            case BoosterType.cutTime: return localization.Text("CODE.Booster.Global.CutTime.Title");
            case BoosterType.seedBoost: return localization.Text("CODE.Booster.Global.SeedBoost.Title");
            // Global items only have keys for profit, cutTime and seedBoost; any other type shows
            // the bare enum name.
            default: return booster.BoosterType.ToString();
        }
    }

    public string getText(UpgradeItem item)
    {
        if (item.isGlobal())
            return globalText(item.booster);

        return plotText(localization.Text(item.PlotKey()), item.booster);
    }

    public string globalText(Booster booster)
    {
        switch (booster.BoosterType)
        {
            case BoosterType.profit: return localization.Text("CODE.Booster.Global.Profit.Text", booster.Multiplier);
            case BoosterType.cutTime: return localization.Text("CODE.Booster.Global.CutTime.Text", toDiscountPercentage(booster.Multiplier));
            case BoosterType.seedBoost: return localization.Text("CODE.Booster.Global.SeedBoost.Text", seedBoostPercentage(booster.Multiplier));
            default: return booster.BoosterType.ToString();
        }
    }

    /// <summary>
    /// Only the seeds currency picks the seed banner; every other currency, cash included, gets the
    /// gold banner.
    /// </summary>
    public string itemBought(Booster booster)
    {
        if (booster.Currency == BoosterCurrency.currencySeeds)
            return localization.Text("CODE.Booster.Banner.SeedBought.Text");

        return localization.Text("CODE.Booster.Banner.GoldBought.Text");
    }

    /// <summary>
    /// Turns a multiplier into the percentage gained: 1.5 gives (1.5 - 1) * 100 = 50, so "50". A
    /// multiplier below 1 gives a negative number.
    /// </summary>
    protected string seedBoostPercentage(float multiplier)
    {
        return Mathf.Round((multiplier - 1f) * 100f).ToString();
    }

    /// <summary>
    /// Turns a multiplier into the percentage removed: 0.8 gives (1 - 0.8) * 100 = 20, so "20". A
    /// multiplier above 1 gives a negative number.
    /// </summary>
    protected string toDiscountPercentage(float multiplier)
    {
        return Mathf.Round((1f - multiplier) * 100f).ToString();
    }

    /// <summary>
    /// Every type except profit uses the cut-time milestone key. The multiplier is only scaled by
    /// 100 and not taken from 1, so 0.5 is passed as 50, not as the 50 that toDiscountPercentage
    /// would also give for 0.5, nor the 25 it gives for 0.75.
    /// </summary>
    public string levelUpText(Booster booster)
    {
        switch (booster.BoosterType)
        {
            case BoosterType.profit: return localization.Text("CODE.Milestones.Profit.Text", booster.Multiplier);
            case BoosterType.cutTime:
            default: return localization.Text("CODE.Milestones.Cuttime.Text", booster.Multiplier * 100f);
        }
    }
}
