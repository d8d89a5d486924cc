using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Newtonsoft.Json;
using Zenject;
using Big;

/// <summary>
/// Class to manage everything to do with the Gem Shop to reduce clutter in HUD
/// </summary>
public class GemShopManager : IInitializable {
    /// <summary>
    /// Reward enums- used when a player makes a purchase
    /// </summary>
    public enum GemRewardType { profitX3, claimSeedsWithoutReset, addToTimeX4h, addToTimeX168h, addToTimeX24h, gachaBoxes, goldenGacha }

    /// <summary>
    /// Obj enums that used when a player makes a purchase
    /// </summary>
    public enum ObType { Doghouse, Tractor, Outhouse, Bird, Boat, Sickle, None }

    /// <summary>
    /// Static method to read from resource file and fill a dictionary accessable to the GemShopManager
    /// </summary>
    /// <returns>Dictionary of all the Gem items</returns>
    public static Dictionary<string, GemItem> parseGemItems() {
        // The first row of the table is a header. Column 1 is never read. A column 5 or 6 value
        // that is not an enum name makes Enum.Parse throw, and a repeated product ID makes
        // ToDictionary throw.
        var TSVLines = TSVParser.parser.parseResource("gems").Skip(1);
        //List of the gemitems
        var items = TSVLines.Select(line =>
                                    new GemItem(line[0],
                                                Int32.Parse(line[2]),
                                                line[3],
                                                line[4],
                                                (GemRewardType)Enum.Parse(typeof(GemRewardType), line[5]), 
                                                (ObType)Enum.Parse(typeof(ObType), line[6]),
                                                line[7])).ToList();
        return items.ToDictionary(t => t.ProductID, t => t);
    }

    [Inject]
    private GameService game;
    [Inject]
    private LocalizationService loc;
    [Inject]
    private GachaService gacha;
    [Inject]
    private RewardService rewards;

    public Dictionary<string, GemItem> Items = new Dictionary<string, GemItem>();
    
    [Inject]
    private void Init() {
        // This runs at injection time, before Initialize, so Items is filled before any lookup of
        // the scene objects.
        Items = parseGemItems();
    }

    private GemItem m_currentlyActiveGemItem; //Item being bought
    private DangerousSeedsPopupMgr m_DSPM; //Handles the popup for buying instakillseeds
    private GachaBoxManager m_gm; //Manager calling the buying of gacha boxes

    //This method finds and references the popup elements
    public void Initialize() {
        // These lookups go by scene path and object name. They return null if the HUD or
        // GachaBoxManager is not in the scene yet, and GetComponent then throws. The seeds popup
        // is closed (inactive) at start, so it is looked up below the active panel.
        m_DSPM = GameObject.Find("HUD/SafeAreaPanel").transform.Find("menus/seedPurchaseConfirmation")
                         .GetComponent<DangerousSeedsPopupMgr>();
        m_gm = GameObject.Find("GachaBoxManager").GetComponent<GachaBoxManager>();
    }


    /// <summary>
    /// Convert JSON object to the list of golden item IDs
    /// </summary>
    /// <param name="obj">The JSON object that the IDs are stored in</param>
    /// <returns>List of golden item strings</returns>
    public static List<string> JSONToGoldenItemIDs(JSONObject obj) {
        List<string> goldenItemIDs = new List<string>();
        if (obj != null) {
            for (int i = 0; i < obj.Count; i++) {
                // Each element's string value is read. A non-string element gives whatever its str
                // field holds.
                goldenItemIDs.Add(obj[i].str);
            }
        }
        return goldenItemIDs;
    }

    /// <summary>
    /// Called by the item button
    /// </summary>
    /// <param name="ID">The ID of the item to buy</param>
    public void BuyGemItem(string ID) {
        GemItem item;
        // An unknown ID is ignored, and no popup opens.
        if (Items.TryGetValue(ID, out item)) {
            BuyGemItem(item);
        }
    }

    /// <summary>
    /// Actual call to trigger the buying process
    /// </summary>
    /// <param name="itm">The item to buy</param>
    public void BuyGemItem(GemItem itm) {
        // The item is stored here because the confirmation popup calls BuyGemItemConfirmed with no
        // argument, which then reads this field.
        m_currentlyActiveGemItem = itm;
        game.UI.OpenGemConfirmationPopup();
    }

    /// <summary>
    /// Called when player confirms purchase. Grants reward from m_currentlyActiveGemItem to player
    /// </summary>
    public void BuyGemItemConfirmed(bool bypassCheck = false) {
        GemItem item = m_currentlyActiveGemItem;
        // The seed amount is worked out before any funds are spent, so the warning check and the
        // granted reward use the same value.
        BigDouble PurchasedSeeds = game.calculateNewPrestigePoints(game.Player.GenerationLifeTimeEarnings.Value);

        //If player don't have enough RE
        if (!bypassCheck && !okToBuyInstaSeed(PurchasedSeeds) && item.rewardType == GemRewardType.claimSeedsWithoutReset) {
            //Pop the screen with option to back out
            m_DSPM.setGemItemToBePurchased(item);
            game.UI.OpenDangerousSeedsPopup();
            return;
        }

        if (game.SpendFunds(new BigDouble(item.Price), CurrencyType.Gem, "GemShopPurchase", item.rewardType.ToString())) {
            bool refunded = false;
            //Grant rewards as per item details
            switch (item.rewardType) {
                case GemRewardType.profitX3:
                    // The banner reads gemBonusMultiplier after the reward is given, so it shows
                    // the updated value.
                    rewards.GiveReward(new Reward { Type = RewardType.multiplyGlobal, Amount = new BigDouble(3)}, IncomeType.GemShopPurchase);
                    game.UI.MakeNotificationBannerObject(loc.Text(item.thankYouLocKey, game.Player.gemBonusMultiplier.Value));
                    break;
                    
                case GemRewardType.claimSeedsWithoutReset:
                    rewards.GiveReward(new Reward { Type = RewardType.addToSeeds, Amount = PurchasedSeeds}, IncomeType.GemShopPurchase);
                    game.UI.MakeNotificationBannerObject(loc.Text(item.thankYouLocKey, BigString.ToString(PurchasedSeeds, 2)));
                    break;

                case GemRewardType.addToTimeX4h:
                    rewards.GiveReward(new Reward { Type = RewardType.addToHours, Amount = new BigDouble(4)}, IncomeType.GemShopPurchase);
                    game.UI.MakeNotificationBannerObject(loc.Text(item.thankYouLocKey));
                    break;

                case GemRewardType.addToTimeX168h:
                    rewards.GiveReward(new Reward { Type = RewardType.addToHours, Amount = new BigDouble(168)}, IncomeType.GemShopPurchase);
                    game.UI.MakeNotificationBannerObject(loc.Text(item.thankYouLocKey));
                    break;

                case GemRewardType.addToTimeX24h:
                    rewards.GiveReward(new Reward { Type = RewardType.addToHours, Amount = new BigDouble(24)}, IncomeType.GemShopPurchase);
                    game.UI.MakeNotificationBannerObject(loc.Text(item.thankYouLocKey));
                    break;

                case GemRewardType.gachaBoxes:
                    m_gm.NewPurchaseWithGems(item.ProductID);
                    break;

                case GemRewardType.goldenGacha:
                    string message = "";
                    // If the unique piece cannot be bought, the gems just spent are given back
                    // through the reward service, a connection notice is shown and no golden item
                    // is unlocked.
                    if (!gacha.BuyUniquePiece()) {
                        message = loc.Text("Main.notification.checkConnection");
                        rewards.GiveReward(new Reward { Type = RewardType.addToGems, Amount = new BigDouble(item.Price)}, IncomeType.GemShopPurchase);
                        refunded = true;
                    } else {
                        message = loc.Text(item.thankYouLocKey);
                    }
                    game.UI.MakeNotificationBannerObject(message);
                    break;
            }

            //Add to golden item Ids and refresh shop for each non general purchase
            if (item.worldObject != ObType.None && !refunded) {
                // The Contains check keeps each golden ID in the list only once. GemMenuItem
                // badges react to Add, so a repeat would fire again.
                if (!game.Player.UnlockedGoldenItemIDs.Contains(item.worldObject.ToString())) {
                    game.Player.UnlockedGoldenItemIDs.Add(item.worldObject.ToString());
                }
            }

            //Refresh gem shop
            game.UI.MakeNewGemOffer();
        } else {
            //Pop the not enough gems screen
            game.UI.OpenNotEnoughGemsPopup(item.Price);
        }
    }

    /// <summary>
    /// Determines if an item should count or not depending
    /// on how much stuff the player has already purchased
    /// </summary>
    /// <returns><c>true</c>, if buy insta seed was okayed, <c>false</c> otherwise.</returns>
    /// <param name="PurchasedSeeds">Instakill seeds that player will get from purchase</param>
    public bool okToBuyInstaSeed(BigDouble PurchasedSeeds) {
        // Buying is okayed when twice the purchased seeds is more than the current prestige
        // points. For example, 60 seeds against 100 points is allowed, but 50 is not.
        return (PurchasedSeeds * 2) > game.Player.PrestigePoints.Value;
    }

    /// <summary>
    /// Called from the button
    /// </summary>
    /// <returns>The new gem offer.</returns>
    public GemItem getNewGemOffer() {
        //Get all potential offers
        List<string> offers = new List<string>(Items.Keys);

        //If we dont satisfy the comparisons, remove this as option
        if (!okToBuyInstaSeed(game.calculateNewPrestigePoints(game.Player.GenerationLifeTimeEarnings.Value))) {
            // Pack 05, and packs 06 and 07 below, are removed by hard-coded ID. Removing an ID
            // that is not in the table does nothing.
            offers.Remove("gemPurchasePack05");
        }

        if (game.Player.MostPlotsUnlocked.Value < 9) {
            //If we havent unlocked enough plots, no gachas offered
            offers.Remove("gemPurchasePack06");
            offers.Remove("gemPurchasePack07");	
        }

        //Only unique items that are not yet unlocked are considered first
        List<string> possibleOffers = new List<string>(offers);

        // This loops over offers while removing from the copy, possibleOffers, so the list being
        // looped over is never changed.
        foreach (string id in offers) {
            //Check if this is an unique item
            string worldObjectName = Items[id].worldObject.ToString();
            
            if (!game.Player.UnlockedGoldenItemIDs.Contains(worldObjectName)) {
                //Keep unique items the player doesn't have yet
                if (worldObjectName.CompareTo(ObType.None.ToString()) != 0) {
                    continue;
                }
            }

            //General offers and already unlocked items are removed from possible offers
            possibleOffers.Remove(id);
        }
        
        // Among unique items not yet owned, the cheapest is chosen. On a tie the first one found
        // stays.
        if (possibleOffers.Count > 0) {
            //Find the cheapest item
            var cheapestItem = Items[possibleOffers[0]];
            foreach (var id in possibleOffers) {
                if (Items[id].Price < cheapestItem.Price) {
                    cheapestItem = Items[id];
                }
            }

            return cheapestItem;
        } else {
            //Default to a normal random offer
            return Items[offers[UnityEngine.Random.Range(0, offers.Count)]];
        }
    }
}
