using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;

/// <summary>
/// Class to help construct the dynamically generated Item text
/// </summary>
public class GemMenuItem : MonoBehaviour {
	[Inject] 
    private GameService game;
    [Inject]
    private GemShopManager gemShopManager;
    [Inject]
    private LocalizationService localization;
	[Inject]
	private GameInstantiator instantiator;
	
	public Text PriceString; //Text of how much item costs
	public Text RewardText; //Text of what you get for buying item
	public Text Title; //Text for the item's title
	public GameObject Badge; //Badge: "NEW!"
    public GameObject ImageParent; //Used to insert the pictures for the sale items
    public GameObject BadgeImageParent; //Used to insert the pictures for the badges

    private GemItem m_item; //Reference to the data for this item
    
	void Start() {
        //Hook this first so it always fires after the initial setup call.
        game.Player.gemBonusMultiplier.Subscribe(_ => {
            updateText();
        }).AddTo(this);

        //Read golden unique items from player data and compare with this item
        if (game.Player.UnlockedGoldenItemIDs.Contains(m_item.worldObject.ToString())) {
            //Turn off badge if already have this golden item
            Badge.SetActive(false);
        }

        //Observe for when player buys a golden item
        game.Player.UnlockedGoldenItemIDs.ObserveAdd().Where(newItem => {
            // Golden items are stored by their ObType name, so a match means this item's world
            // object has just been unlocked.
            return newItem.Value.CompareTo(m_item.worldObject.ToString()) == 0;
        }).Subscribe(_ => {
            Badge.SetActive(false);
        }).AddTo(this);
    }

    /// <summary>
    /// Called from button in this item
    /// </summary>
    public void Buy() {
        gemShopManager.BuyGemItem(m_item.ProductID);
    }

    /// <summary>
    /// Adjust the text of this item if it contains the Multiplier
    /// </summary>
    private void updateText() {
        //A bit naive because of the hard coded string comparison, but works for now
        if (m_item.RewardText.CompareTo("boots.gemPurchasePack01.text") == 0) {
            // A multiplier of 1 is shown as 0 in the text, the same rule SetupGemItem uses; a
            // multiplier of 3 shows as 3.
            int profit = game.Player.gemBonusMultiplier.Value != 1 ? game.Player.gemBonusMultiplier.Value : 0;
            RewardText.text = localization.Text(m_item.RewardText, profit);
        }
    }

    /// <summary>
    /// Set up everything associated with this item
    /// </summary>
    /// <param name="itm">item being set up/sold</param>
    public void SetupGemItem(GemItem itm) {
        //Get the profit multiplier- exclude the initial value of 1
        int multiplierValue = game.Player.gemBonusMultiplier.Value != 1 ? game.Player.gemBonusMultiplier.Value : 0;
        m_item = itm;
        Title.text = localization.Text(itm.Title);

        //A bit naive because of the hard coded string comparisons, but works for now
        if (itm.RewardText.CompareTo("boots.gemPurchasePack01.text") == 0) {
            RewardText.text = localization.Text(itm.RewardText, multiplierValue);
        } else if (itm.RewardText.CompareTo("boots.gemPurchasePack06.text") == 0) {
            RewardText.text = localization.Text(itm.RewardText, game.settings.GachaBoxesWithGemPurchase);
        } else {
            RewardText.text = localization.Text(itm.RewardText);
        }
        
        PriceString.text = itm.Price.ToString();
        // The image prefab is loaded by product ID, so every row in the table needs a matching
        // prefab under GemItems.
        string path = "GemItems/" + m_item.ProductID;
		var itemImage = instantiator.Instantiate(path);
		itemImage.transform.SetParent(ImageParent.transform, false);

		// Only items tied to a world object get a badge image; its prefab name is "bonusImg" plus
		// the enum name, for example bonusImgTractor.
		if (itm.worldObject != GemShopManager.ObType.None) {
            string worldObj = "GemItems/bonusImg" + itm.worldObject;
			var worldObjImage = instantiator.Instantiate(worldObj);
			worldObjImage.transform.SetParent(BadgeImageParent.transform, false);
        }
    }
}
