/*
 * Confirms a warned purchase of either a cash upgrade or a gem item. Each setter clears the other
 * item and sets its warning text, so confirm acts on whichever was set last. Confirm buys the
 * item, then closes the popup with a reason string.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DangerousSeedsPopupMgr : MonoBehaviour {

	[Inject]
	GameService game;
	[Inject]
	GemShopManager gemShopManager;
	[Inject]
	LocalizationService loc;

	UpgradeItem cashItemToBePurchased;
	GemItem gemItemToBePurchased;

	public Text WarningText;

	public void setItemToBePurchased(UpgradeItem itm) {
		cashItemToBePurchased = itm;
		gemItemToBePurchased = null;
		WarningText.text = loc.Text ("boots.purchaseWarningText01");
	}
		
	public void setGemItemToBePurchased(GemItem itm)
	{
		gemItemToBePurchased = itm;
		cashItemToBePurchased = null;
		WarningText.text = loc.Text ("boots.purchaseWarningText02");
	}

	public void confirm() {
		if (cashItemToBePurchased != null)
		{
			game.BuySeedUpgrade (cashItemToBePurchased, plotManager());
			game.UI.CloseDangerousSeedsPopup ("DangerousSeedItemPurchased");
		}
		else if (gemItemToBePurchased != null)
		{
			gemShopManager.BuyGemItemConfirmed (true);
			game.UI.CloseDangerousSeedsPopup ("DangerousGemItemPurchased");
		}
		else
		{
			Debug.Log ("Dangerous Seed Item Not Recognized");
		}

	}

	/// <summary>
	/// Finds the plot object by the upgrade's plot name and returns null when no plot matches. It
	/// reads cashItemToBePurchased, so it must only be called while that is set.
	/// </summary>
	PlotManager plotManager() {
		GameObject gm;
		if (game.Plots.TryGetValue (cashItemToBePurchased.PlotName(), out gm)) {
			return gm.GetComponent<PlotManager> ();
		}
		return null;
	}
}
