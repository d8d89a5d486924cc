/*
 * Confirms the pending gem purchase with the gem shop, then closes the confirmation popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GemConfirmation : MonoBehaviour {

	[Inject]
	private GemShopManager gemShopManager;

	[Inject]
	private GameService game;

	public void ConfirmPurchase() {
		gemShopManager.BuyGemItemConfirmed(false);
		game.UI.CloseGemConfirmationPopup("GemPurchaseConfirmed");
	}
	
}
