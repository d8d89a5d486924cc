/*
 * Holds the localization keys used from code as string constants, grouped by feature, and lists
 * them through reflection so they can be checked or printed together. Keys walks the class's
 * public fields and keeps only constants, and DumpToConsole joins that list into one log message.
 * A key becomes part of both outputs just by being declared here as a public const string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Static and never instantiated; Keys can pass null to GetValue because const fields are static.
/// </summary>
public static class LocalizeKey
{
	// Main
	public const string BoosterPlotProfitTitle = "CODE.Booster.Plot.Profit.Title";
	/// <summary>
	/// Each plot booster has a Title key here and a Text key below with the same middle segment.
	/// </summary>
	public const string BoosterPlotAddToStackTitle = "CODE.Booster.Plot.AddToStack.Title";
	public const string BoosterPlotUnlockAutomatorTitle = "CODE.Booster.Plot.UnlockAutomator.Title";
	public const string BoosterPlotCutPriceTitle = "CODE.Booster.Plot.CutPrice.Title";
	public const string BoosterPlotCutTimeTitle = "CODE.Booster.Plot.CutTime.Title";

	public const string BoosterPlotProfitText = "CODE.Booster.Plot.Profit.Text";
	public const string BoosterPlotAddToStackText = "CODE.Booster.Plot.AddToStack.Text";
	public const string BoosterPlotUnlockAutomatorText = "CODE.Booster.Plot.UnlockAutomator.Text";
	public const string BoosterPlotCutPriceText = "CODE.Booster.Plot.CutPrice.Text";
	public const string BoosterPlotCutTimeText = "CODE.Booster.Plot.CutTime.Text";

	/// <summary>
	/// Global boosters follow the same Title and Text pairing as the plot boosters above.
	/// </summary>
	public const string BoosterGlobalProfitTitle = "CODE.Booster.Global.Profit.Title";
	public const string BoosterGlobalCutTimeTitle = "CODE.Booster.Global.CutTime.Title";
	public const string BoosterGlobalSeedBoostTitle = "CODE.Booster.Global.SeedBoost.Title";

	public const string BoosterGlobalProfitText = "CODE.Booster.Global.Profit.Text";
	public const string BoosterGlobalCutTimeText = "CODE.Booster.Global.CutTime.Text";
	public const string BoosterGlobalSeedBoostText = "CODE.Booster.Global.SeedBoost.Text";

	public const string BoosterBannerGoldBought = "CODE.Booster.Banner.GoldBought.Text";
	public const string BoosterBannerSeedBought = "CODE.Booster.Banner.SeedBought.Text";

	public const string FacebookAddedFarmer = "CODE.Facebook.AddedFarmerForPlot.Text";
	public const string FacebookLoginFailed = "CODE.Facebook.LoginFailed.Text";
	public const string FacebookLoggedIn = "CODE.Facebook.LoggedIn.Text";
	public const string FacebookLoggedOut = "CODE.Facebook.LoggedOut.Text";
	public const string FacebookSelectFarmers = "CODE.Facebook.SelectFarmersForPlot.Text";

	public const string IAPItemBuy = "CODE.IapItem.Price.Text";
	public const string IAPItemAmountOfGems = "CODE.IapItem.AmountOfGems.Text";

	public const string MilestoneLevelUpProfit = "CODE.Milestones.Profit.Text";
	public const string MilestoneLevelUpCuttime = "CODE.Milestones.Cuttime.Text";

	public const string WelcomeBackButtonAdAvailable = "CODE.WelcomeBack.AdAvailable.Button.Text";
	public const string WelcomeBackButtonNoAdAvailable = "CODE.WelcomeBack.NoAdAvailable.Button.Text";

	public const string HarvestNewHarvestText = "CODE.Harvest.NewHarvest.Text";

	//special Tutorial
	public const string purchaseWarningText01 = "boots.purchaseWarningText01";
	/// <summary>
	/// From here on the keys use other prefixes than CODE, so Keys returns a mix of naming schemes
	/// and a prefix alone does not pick out all code keys.
	/// </summary>
	public const string purchaseWarningText02 = "boots.purchaseWarningText02";

	//tutorial text goals
	public const string tutorialgoal01 = "tutorial.goal.01";
	public const string tutorialgoal02 = "tutorial.goal.02";
	public const string tutorialgoal03 = "tutorial.goal.03";
	/// <summary>
	/// tutorialgoal032 is declared between goals 03 and 04; Keys lists fields in reflection order,
	/// which is not guaranteed to match declaration order.
	/// </summary>
	public const string tutorialgoal032 = "tutorial.goal.032";
	public const string tutorialgoal04 = "tutorial.goal.04";
	public const string tutorialgoal05 = "tutorial.goal.05";
	public const string tutorialgoal06 = "tutorial.goal.06";
	public const string tutorialgoal07 = "tutorial.goal.07";
	public const string tutorialgoal08 = "tutorial.goal.08";

	//Notification Strings
	public const string friendFarmerAdded = "Main.notification.friendFarmerAdded.Text";
	public const string gemsBought = "Main.notification.gemsBought";
	public const string checkConnection = "Main.notification.checkConnection";
	public const string addingFriendFarmerFailed = "Main.notification.friendFarmerAdded.Failed.Text";

	//Force Update
	public const string forceUpdateBody = "ForceUpdate.Body";
	public const string forceUpdateButton = "ForceUpdate.Button";
	public const string forceUpdateTitle = "ForceUpdate.Title";

	//checkIfIngredientIsCardable -> ShowExplainCardableIngredient
	public const string ShoeboxFoundText = "CODE.ShoeboxFound.Text";
	/// <summary>
	/// These values end in a lowercase text segment, unlike the Text keys above; each value is used
	/// exactly as written.
	/// </summary>
	public const string CropNameLevelUp = "CODE.FarmMastery.CropNameLevelUp.text";
	public const string CropNameDiscovered = "CODE.FarmMastery.CropNameDiscovered.text";
	public const string CropNameFound = "CODE.FarmMastery.CropNameFound.text";

	//buyGachaText -> ShowShoeboxGetShine
    public const string GemShoeboxBuy = "boots.purchaseThankYou07";

	/// <summary>
	/// The value is a long dotted path rather than a short key, yet Keys returns it like every
	/// other constant.
	/// </summary>
	public const string RudolfTimer = "Main.harvestMenuEntry.contentPanel.popupTable.watchToStartButton.eventTimer.eventTimer";

	//special mailbox
	//Gifting
	public const string ApprequestTitleFromGifting = "mailbox.AppRequest.Title";
	public const string ApprequestMessageFromGifting = "mailbox.AppRequest.Message";

	public const string GiftAddToGems = "mailbox.Gift.addToGems";
	public const string GiftAddToTime = "mailbox.Gift.addToTime";
	public const string GiftMultiplySeeds = "mailbox.Gift.multiplySeeds";
	public const string GiftAddToShoeboxes = "mailbox.Gift.addToShoeboxes";
	public const string GiftMultiplyCoins = "mailbox.Gift.multiplyCoins";
	public const string GiftTitle = "mailbox.Gift.Title";
	public const string GiftMessage = "mailbox.Gift.Message";
	/// <summary>
	/// GiftError and GiftsSent point into the mailbox ListItem keys, not the Gift keys, though they
	/// are grouped with the gifts.
	/// </summary>
	public const string GiftError = "mailbox.ListItem.NoNetwork.Desc";
	public const string GiftsSent = "mailbox.ListItem.SentAFreeGift";

	//Only hours. Needed for harvest popup 
	public const string OfferAddToTimeText = "boots.bundle.addToTime.Text";
	public const string OfferAddToTimeMainOfferText = "boots.bundle.consumable.addtohours.text";

	public static IEnumerable<string> Keys()
	{
		// GetFields with no flags returns only public fields; IsLiteral keeps const fields and
		// drops static readonly ones. The cast with as gives null for a non-string constant
		// instead of throwing, so such a constant would appear as a null entry.
		return typeof(LocalizeKey).GetFields().Where(p => p.IsLiteral).Select(p => p.GetValue(null) as string);
	}

	public static void DumpToConsole()
	{
		// ToArray enumerates Keys once, and Join puts one key per line under the header; with no
		// keys the message is just the header and a newline.
		Debug.Log("LOCALIZE KEYS\n" + string.Join("\n", Keys().ToArray()));
	}
}
