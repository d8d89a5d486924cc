/*
 * Decides which purchasable bundle to offer the player and when. Event streams built in Initialize
 * (menu exits, plot unlocks combined with harvests, welcome-back popups) pick a bundle id through
 * GiveBundleIDAfterSun or GiveBundleIDForOffer. CreateOffer then sets the player's offer timer and
 * pushes the id into CurrentOfferBundleID. A subscription on that id looks it up in Items, which
 * is loaded from the "offers" table, and publishes it as CurrentOffer. Player.OffersShown records
 * one-time placements so they are not offered twice, and when OfferOn turns false the id is reset
 * to "none".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using System;

public class OfferManager : IInitializable{
    [Inject] GameService game;
    [Inject(Id = "Root")] GameObject root;
    [Inject] IAPService IAPs;
    [Inject] GachaService gacha;
    /// <summary>
    /// Offer rows keyed by product id; ToDictionary throws if the table lists the same product id
    /// twice.
    /// </summary>
    public Dictionary<string, OfferData> Items;

    /// <summary>
    /// Built from a stream that never emits, so CurrentOffer holds no offer until a valid bundle id
    /// arrives.
    /// </summary>
    public ReactiveProperty<OfferData> CurrentOffer = Observable.Never<OfferData>().ToReactiveProperty();
    /// <summary>
    /// Read once in Initialize when the Delay operators are built, so later changes to the setting
    /// do not affect existing streams.
    /// </summary>
    float m_delayTimer;
    /// <summary>
    /// These four level-up bundle ids are only used to exclude bundles from the random pool, based
    /// on the highest card level.
    /// </summary>
    const string bundleIDForLevelUp4 = "com.selnevan.boots.bundle.levelup4";
    const string bundleIDForLevelUp3 = "com.selnevan.boots.bundle.levelup3";
    const string bundleIDForLevelUp2 = "com.selnevan.boots.bundle.levelup2";
    const string bundleIDForLevelUp1 = "com.selnevan.boots.bundle.levelup1";

    /// <summary>
    /// Zenject runs this during injection, before Initialize, so Items is filled before any
    /// subscription looks ids up.
    /// </summary>
    [Inject] void Init() {
        Items = parseOfferData();
    }

    static Dictionary<string, OfferData> parseOfferData() {
        // Skips the header row; columns are product id, duration, title, text and thank-you text,
        // and float.Parse throws on a malformed duration.
        var data = TSVParser.parser.parseResource("offers").Skip(1);
        var list = data.Select(line => new OfferData(line[0], float.Parse(line[1]), line[2], line[3], line[4])).ToList();
        return list.ToDictionary(t => t.ProductID, t => t);
    }

    public void Initialize() {
        m_delayTimer = game.settings.OfferDelayAfterTrigger;
        if (game.settings.DebugBuild) { m_delayTimer = 3f; }

        #region Offers triggered by events
        // Take(1) spends this trigger on the first matching exit even when GiveBundleIDAfterSun
        // returns an empty id and CreateOffer does nothing.
        game.UI.MenuExits.Where(exit => exit.exitReason == "SunProfitsClaimed" && !game.OfferOn.Value)
            .Take(1).Delay(TimeSpan.FromSeconds(m_delayTimer))
            .Subscribe(_ => {
                CreateOffer(GiveBundleIDAfterSun());
            }).AddTo(root);

        // ObserveCountChanged(false) skips the current count, so this only fires once the plot
        // count changes; CombineLatest re-checks on every harvest change too, and Take(1) limits
        // it to one offer.
        game.UnlockedPlots.ObserveCountChanged(false).Select(count => count == 1).CombineLatest(game.Player.HarvestsDone, (firstUnlocked, harvests) => {
            return firstUnlocked && harvests > 0; // if second plot is unlocked, and we've harvested in the current session
        }).Where(firstUnlockedAndHarvested => firstUnlockedAndHarvested && !game.OfferOn.Value)
            .Take(1).Delay(TimeSpan.FromSeconds(m_delayTimer))
            .Subscribe(_ => {
                CreateOffer(GiveBundleIDForOffer());
            }).AddTo(root);

        // Not limited to once: with AmountOfSessionsBetweenOfferChecks of 3 it fires on sessions
        // 3, 6, 9; values below 2 are raised to 2. OfferOn is checked before the 5 second delay,
        // and CreateOffer checks it again.
        game.UI.MenuExits.Where(exit => exit.menu == "welcomeBackPopup" && !game.OfferOn.Value).Select(_ => game.Player.SessionNumber.Value) // get sessionNo on every popup
            .Where(sessionNo => sessionNo != 0 && sessionNo % System.Math.Max(2, game.settings.AmountOfSessionsBetweenOfferChecks) == 0) // every x session
            .Delay(TimeSpan.FromSeconds(5f)) // if WelcomeBackPopup closes, then 5 seconds later, offer
            .Subscribe(_ => {
                CreateOffer(GiveBundleIDForOffer());
            }).AddTo(root);
        #endregion

        // external event when a new bundleID is given to the player
        game.Player.CurrentOfferBundleID.Where(bundleID => bundleID != "none")
            .Do(bundleID => Debuggable.debug(this, "setting current offer bundleID to " + bundleID))
            .Subscribe(bundleID => {
                // An unknown or already bought id still clears the timer, so the offer UI switches
                // off instead of staying up with no offer.
                OfferData d;
                // check if valid bundleID, and that we haven't purchased it before, then create the offer
                if(Items.TryGetValue(bundleID, out d) && !game.Player.OwnedDurableBundleIDs.Contains(bundleID)) { CurrentOffer.Value = d; }
                // if all else fails, reset the timer to deactivate UI for the offer
                else { game.Player.OfferTimer.Value = 0f; }
            }).AddTo(root);
            

        // when OfferOn turns into false, reset the offering bundleID to "none"
        game.OfferOn.Where(offerOn => !offerOn)
            .Subscribe(_ => {
                // Also clears the plot name so the next offer starts without a stale crop.
                game.Player.CurrentOfferBundleID.Value = "none";
                game.Player.CurrentOfferPlotName = string.Empty;
            }).AddTo(root);

        // Only durable purchases whose id is an offer in Items get the thank-you notification;
        // other durable ids are ignored.
        IAPs.IAPCompleted.Where(iap => iap.Item.IAPType == IAPType.durable).Select(itm => itm.Item.ProductID)
            .Subscribe(id => {
                OfferData item;
                if (Items.TryGetValue(id, out item)) {
                    game.UI.ShowNotificationAndThanksForBundle(item);
                }
            }).AddTo(root);
    }

    void CreateOffer(string id, string debugMsg = "") {
        Debuggable.debug(this, "Check if there is a valid offer for " + id.ToString() + debugMsg);
        OfferData d;
        // Does nothing while an offer is running, for an empty id, or for an id not in Items.
        if (!game.OfferOn.Value && !string.IsNullOrEmpty(id) && Items.TryGetValue(id, out d)) {
            game.Player.OfferTimer.Value = d.OfferDuration;
            // The timer is set first, so it already holds the duration when the id subscription
            // runs; forcing notification re-triggers even when the id equals the current value.
            game.Player.CurrentOfferBundleID.SetValueAndForceNotify(id);
        }
    }

    /// <summary>
    /// Branches are tried in order: plot seven, plot nine, then a random pick. The one-time
    /// placements are marked shown even when the bundle is already owned, and in that case an empty
    /// id is returned.
    /// </summary>
    string GiveBundleIDForOffer() { // called during sessions
        var selectedBundleID = string.Empty;

        if(game.Player.MostPlotsUnlocked.Value >= 7 &&
           !game.Player.OffersShown.Contains(OfferPlacement.afterPlotSevenHarvest)) {
            game.Player.OffersShown.Add(OfferPlacement.afterPlotSevenHarvest);

            if(!game.Player.OwnedDurableBundleIDs.Contains(game.settings.BundleOfferedPlotSeven))
                selectedBundleID = game.settings.BundleOfferedPlotSeven;

        } else if(game.Player.MostPlotsUnlocked.Value >= 9 &&
                  !game.Player.OffersShown.Contains(OfferPlacement.afterPlotNineHarvest)) {
            
            game.Player.OffersShown.Add(OfferPlacement.afterPlotNineHarvest);

            if(!game.Player.OwnedDurableBundleIDs.Contains(game.settings.BundleOfferedPlotNine))
                selectedBundleID = game.settings.BundleOfferedPlotNine;
        }

        // below are offers that can happen multiple times, but they either require having seen an offer for the first sun, and the probabilities work out
        else if (game.Player.OffersShown.Contains(OfferPlacement.afterFirstSun) && 
                (game.settings.ShowOfferAfterHarvestChance > GachaService.RandomDouble(0, 1) || game.settings.DebugBuild)) { 

            // create a pool of the owned bundle IDs to exlude from picking
            var ownedBundleIDs = new List<string>(game.Player.OwnedDurableBundleIDs);

            // The plot-nine bundle is kept out of the random pool.
            if (!ownedBundleIDs.Contains(game.settings.BundleOfferedPlotNine)) {
                ownedBundleIDs.Add(game.settings.BundleOfferedPlotNine);
            }

            // get the highest card level
            CardLevel highestLevel = CardLevel.Locked;
            // Relies on CardLevel ordering; with no cards, highestLevel stays Locked and the
            // default case applies.
            for (int i = 0; i < game.Player.CardDatas.Count; i++) {
                var cData = game.Player.CardDatas[i];
                if(cData.CardLevels.Value > highestLevel) { highestLevel = cData.CardLevels.Value; }
            }
            // Each level excludes some level-up bundles, e.g. Gold excludes only level-up 4,
            // leaving 1 to 3 eligible if they are in Items.
            switch (highestLevel) {
                case CardLevel.Platinum:
                    ownedBundleIDs.Add(bundleIDForLevelUp4);
                    ownedBundleIDs.Add(bundleIDForLevelUp3);
                    break;
                case CardLevel.Gold:
                    ownedBundleIDs.Add(bundleIDForLevelUp4);
                    break;
                case CardLevel.Silver:
                    ownedBundleIDs.Add(bundleIDForLevelUp1);
                    break;
                case CardLevel.Bronze:
                    ownedBundleIDs.Add(bundleIDForLevelUp2);
                    ownedBundleIDs.Add(bundleIDForLevelUp1);
                    break;
                default:
                    ownedBundleIDs.Add(bundleIDForLevelUp2);
                    ownedBundleIDs.Add(bundleIDForLevelUp1);
                    break;
            }

            // Every offer id not excluded; if none remain, the empty id is returned and no offer
            // is made.
            var possibleOfferIDs = Items.Keys.ToList().Except(ownedBundleIDs).ToList();

            if (possibleOfferIDs.Count > 0) {
                int randomNumber = GachaService.RandomNumber(0, possibleOfferIDs.Count);
                selectedBundleID = possibleOfferIDs.ElementAt(randomNumber);
            }
        }
        return selectedBundleID;
    }

    /// <summary>
    /// One-time first-sun offer, marked shown even when the bundle is already owned.
    /// </summary>
    string GiveBundleIDAfterSun() {
        var selectedBundleID = string.Empty;
        if(!game.Player.OffersShown.Contains(OfferPlacement.afterFirstSun)) {
            game.Player.OffersShown.Add(OfferPlacement.afterFirstSun);
            if (!game.Player.OwnedDurableBundleIDs.Contains(game.settings.BundleOfferedAfterSun))
                selectedBundleID = game.settings.BundleOfferedAfterSun;
        }
        return selectedBundleID;
    }

    /// <summary>
    /// Picks a crop name for a bundle offer. With 2 Locked and 5 Bronze cards it picks among the 2
    /// Locked; Bronze and Silver only count once none is Locked. The fixed name is returned when
    /// every card is filtered out.
    /// </summary>
    public string GivePlotIDforBundle() {
        // first filter out blacklisted crops
        var unblacklistedCards = game.Player.CardDatas.Where(cd => !gacha.DailyRewardCropsExcludeFromGacha.Contains(cd.IngredientName));

        // priority is Locked, Bronze, Silver
        var pool1 = unblacklistedCards.Where(cd => cd.CardLevels.Value == CardLevel.Locked).Select(cd => cd.IngredientName).ToList();
        var pool2 = unblacklistedCards.Where(cd => cd.CardLevels.Value == CardLevel.Bronze).Select(cd => cd.IngredientName).ToList();
        var pool3 = unblacklistedCards.Where(cd => cd.CardLevels.Value == CardLevel.Silver).Select(cd => cd.IngredientName).ToList();

        var pool = new List<string>(); // the crops we're going to randomly return from

        if (pool1.Count > 0) { pool.AddRange(pool1); }
        else if (pool2.Count > 0 || pool3.Count > 0) { // if there's something in bronze or silver (or both), use those
            pool.AddRange(pool2);
            pool.AddRange(pool3);
        } else { // if there's nothing to pull from yet (e.g. not enough suns gathered), just get one from the unblacklisted cards
            var fallbackPool = unblacklistedCards.Select(cd => cd.IngredientName);
            pool.AddRange(fallbackPool);
        }
        if (pool.Count > 0) {
            int random = GachaService.RandomNumber(0, pool.Count);
            return pool[random];
        }
        return "Carrots"; // error handling :') e.g. no cards unlocked because new player
    }

    // static functions
    public static List<OfferPlacement> JSONToOfferPlacements(JSONObject obj) {
        var target = new List<OfferPlacement>();
        if (obj != null) {
            for (int i = 0; i < obj.Count; i++) {
                var placementString = obj[i].str;
                // Enum.Parse throws on a name that is not an OfferPlacement; a null obj gives an
                // empty list.
                OfferPlacement placement = (OfferPlacement)Enum.Parse(typeof(OfferPlacement), placementString);
                target.Add(placement);
            }
        }
        return target;
    }

    public static List<string> JSONToOwnedDurableBundleIDs(JSONObject obj) {
        var target = new List<string>();
        if (obj != null) {
            for (int i = 0; i < obj.Count; i++) {
                // Takes each element's str as an id; a null obj gives an empty list.
                target.Add(obj[i].str);
            }
        }
        return target;
    }
}

/// <summary>
/// One row of the offers table; OfferDuration is copied into the player's OfferTimer when the offer
/// starts.
/// </summary>
public class OfferData {
    public string ProductID;
    public float OfferDuration;
    public string LocTitle;
    public string LocText;
    public string LocThankYou;

    public OfferData(string id, float d, string title, string text, string thanks) {
        ProductID = id; OfferDuration = d;
        LocTitle = title; LocText = text; LocThankYou = thanks;
    }
}
