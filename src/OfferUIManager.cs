/*
 * Builds and maintains the offer menu for the current in-app purchase bundle. Start wires reactive
 * streams: the offer timer drives a countdown label, each new CurrentOffer rebuilds the reward
 * objects, fetched store data fills the title and price, a matching completed purchase closes the
 * menu and zeroes the timer, and OfferOn shows or hides the popup entry points.
 * MakeOfferObjectForBundle picks a prefab for the main reward under OfferMainTransform and places
 * up to four extra rewards into numbered slots. Crop rewards instead show a before card, an arrow
 * and an after card. Every instantiated object is kept in a field so CleanUpPreviousOffer can
 * destroy it before the next build or after a purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using UnityEngine.UI;
using UniRx.Triggers;
using Zenject;

public class OfferUIManager : MonoBehaviour
{
	[Inject] GameService game;
	[Inject] IAPService IAPs;
	[Inject] protected readonly GameInstantiator instantiator;
	[Inject] LocalizationService loc;
	[Inject] OfferManager offers;
	[Inject] RewardService rewards;
	public MasteryCardImageManager imageManager;
	public Text OfferCountDownText;

	public GameObject GachaMainOfferObject;
	public GameObject GachaArrowObject;
	public GameObject CloudMainOfferObject;
	public GameObject SunMainOfferObject;
	public GameObject ShoeboxMainOfferObject;
	public GameObject AddToGemsMainOfferObject;
	public GameObject AddToCoinsMainOfferObject;
	public GameObject AddToShoeboxesMainOfferObject;
	public GameObject AddToSeedsMainOfferObject;
	public GameObject AddToTimeMainOfferObject;
	public Text OfferTitleText;
	public Text OfferPriceText;

	public GameObject CoinExtraOfferObject;
	public GameObject GemExtraOfferObject;
	public GameObject SeedExtraOfferObject;
	public GameObject ShoeboxExtraOfferObject;
	public GameObject TimeExtraOfferObject;

	public Transform OfferMainTransform;
	public Transform OfferResource1Transform;
	public Transform OfferResource2Transform;
	public Transform OfferResource3Transform;
	public Transform OfferResource4Transform;

	public GameObject SunPopUpOfferEntryPoint;
	public GameObject CloudPopUpOfferEntryPoint;
	public GameObject CloudExtendPopUpOfferEntryPoint;
	public GameObject CloudEventSuccesfullOfferEntryPoint;

	[SerializeField]
	private GameObject OnSaleBadge;
	[SerializeField]
	private GameObject OnSaleBadgeOfferButton;

	/// <summary>
	/// Holds the main reward object, or the before-card container for crop offers; the second and
	/// third fields are set only by InstantiatePlotOfferObjects, for the arrow and the after card.
	/// </summary>
	private GameObject m_OfferMainGameObject;
	private GameObject m_OfferMainGameObject2;
	private GameObject m_OfferMainGameObject3;
	/// <summary>
	/// Maps slot numbers 1 to 4 to their transforms; any other position has no entry, so
	/// MakeExtraOfferObjectForBundle skips it.
	/// </summary>
	private Dictionary<int, Transform> m_offerExtraResourceTransform = new Dictionary<int, Transform>();
	/// <summary>
	/// Extra reward objects of the current offer keyed by slot, emptied by CleanUpPreviousOffer.
	/// </summary>
	private Dictionary<int, GameObject> m_offerExtraGameObject = new Dictionary<int, GameObject>();

	void Start()
	{
		// The slots are filled before the CurrentOffer subscription below, so they already exist
		// when the first offer is built.
		m_offerExtraResourceTransform[1] = OfferResource1Transform;
		m_offerExtraResourceTransform[2] = OfferResource2Transform;
		m_offerExtraResourceTransform[3] = OfferResource3Transform;
		m_offerExtraResourceTransform[4] = OfferResource4Transform;

		// DistinctUntilChanged writes the label only when the formatted string differs from the
		// previous one.
		game.Player.OfferTimer
			.Select(timer => { return game.UI.formatSeconds(timer); })
			.DistinctUntilChanged()
			.SubscribeToText(OfferCountDownText)
			.AddTo(this);

		offers.CurrentOffer.Subscribe(offer =>
		{
			MakeOfferObjectForBundle(offer);
		}).AddTo(this);
		
		// CombineLatest emits once both sources have a value and again on every change, so a new
		// bundle ID after the fetch refreshes the price; this can also replace a title set by
		// MakeOfferObjectForBundle with the store title.
		IAPs.ProductDataFetched.CombineLatest(game.Player.CurrentOfferBundleID, (fetched, bundleID) => {
			return fetched && bundleID != "none";
		}).Where(shouldSetupPrice => shouldSetupPrice).Subscribe(_ => {
			SetupIAPFromAppStore();
		}).AddTo(this);

		// A purchase counts only if its product matches the current bundle and, for crop rewards,
		// its plot matches CurrentOfferPlotName; buying the same bundle for another plot leaves
		// the offer open.
		IAPs.IAPCompleted.Select(iapTrans => iapTrans.Item).Where(itm => itm.ProductID == game.Player.CurrentOfferBundleID.Value)
						  .Where(itm => !itm.Reward.isCropReward() || (itm.Reward.isCropReward() && itm.Reward.PlotName == game.Player.CurrentOfferPlotName))
						  .Subscribe(_ =>
		{
			CurrentOfferBought();
		}).AddTo(this);

		// This and the next subscription only ever activate entry points; hiding them is left to
		// the OfferOn false subscription below.
		game.OfferOn.CombineLatest(game.Player.CurrentOfferBundleID, (offerOn, bundleID) => {
			return offerOn && bundleID == game.settings.BundleOfferedAfterSun;
		})
			.Where(shouldShow => shouldShow)
			.Subscribe(_ => {
				SunPopUpOfferEntryPoint.SetActive(true);
			}).AddTo(this);

		game.OfferOn.CombineLatest(game.Player.CurrentOfferBundleID, (offerOn, bundleID) => {
			return offerOn && bundleID == game.settings.BundleOfferedPlotSeven;
		})
			.Where(shouldShow => shouldShow)
			.Subscribe(_ => {
				CloudPopUpOfferEntryPoint.SetActive(true);
				CloudExtendPopUpOfferEntryPoint.SetActive(true);
				CloudEventSuccesfullOfferEntryPoint.SetActive(true);
			}).AddTo(this);

		// When the offer ends, all four entry points are hidden and the menu is closed if it is
		// showing.
		game.OfferOn
			.Where(offerOn => !offerOn)
		  .Subscribe(_ =>
		{
			CloudEventSuccesfullOfferEntryPoint.SetActive(false);
			CloudExtendPopUpOfferEntryPoint.SetActive(false);
			CloudPopUpOfferEntryPoint.SetActive(false);
			SunPopUpOfferEntryPoint.SetActive(false);
			if (game.UI.OfferMenu.activeInHierarchy)
				game.UI.CloseOfferMenu("offerNotOn");
		}).AddTo(this);

		// Each time the menu is enabled, the crop cards are rebuilt for the stored plot, but only
		// if an offer is on, a bundle is set and a plot has been chosen.
		game.UI.OfferMenu.OnEnableAsObservable()
			.Where(_ => {
				return game.OfferOn.Value && game.Player.CurrentOfferBundleID.Value != "none" && game.Player.CurrentOfferPlotName != string.Empty;
			})
			.Subscribe(_ => {
				RefreshCropOfferImages();
			}).AddTo(this);
	}

	public void MakeOfferObjectForBundle(OfferData bd)
	{
		// Any product ID missing from IAPService.Items builds nothing, and the sale badges keep
		// their last state.
		CleanUpPreviousOffer();

		IAPItem item;

		if (IAPService.Items.TryGetValue(bd.ProductID, out item))
		{
			// Offer MainResource
			switch (item.Reward.Type)
			{
				case RewardType.multiplySun:
					m_OfferMainGameObject = InstantiateAndSetParent(SunMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), loc.Text(bd.LocText));
					break;
				case RewardType.multiplyCloud:
					m_OfferMainGameObject = InstantiateAndSetParent(CloudMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), loc.Text(bd.LocText));
					break;
				case RewardType.shoeboxFromAdChanceTo:
					m_OfferMainGameObject = InstantiateAndSetParent(ShoeboxMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), loc.Text(bd.LocText));
					break;
				case RewardType.addToGems:
					m_OfferMainGameObject = InstantiateAndSetParent(AddToGemsMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), item.Reward.Amount.ToString());
					break;
				case RewardType.multiplyCoins:
					m_OfferMainGameObject = InstantiateAndSetParent(AddToCoinsMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), item.Reward.Amount.ToString(), item.Reward);
					break;
				case RewardType.multiplySeeds:
					m_OfferMainGameObject = InstantiateAndSetParent(AddToSeedsMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), item.Reward.Amount.ToString(), item.Reward);					
					break;
				case RewardType.addToShoeboxes:
					m_OfferMainGameObject = InstantiateAndSetParent(AddToShoeboxesMainOfferObject, OfferMainTransform);
					SetMainOfferTexts(loc.Text(bd.LocTitle), item.Reward.Amount.ToString());
					break;
				case RewardType.addToTime:
					m_OfferMainGameObject = InstantiateAndSetParent(AddToTimeMainOfferObject, OfferMainTransform);
					// The amount is passed into a localized format string rather than shown as a
					// bare number.
					SetMainOfferTexts(loc.Text(bd.LocTitle), loc.Text("boots.bundle.consumable.addtohours.text", item.Reward.Amount.ToString()));
					break;
				case RewardType.uniqueGachaPieces:
					// The plot is chosen once and stored on the player, so later rebuilds of the
					// same offer reuse it.
					if (game.Player.CurrentOfferPlotName == string.Empty)
					{
						game.Player.CurrentOfferPlotName = offers.GivePlotIDforBundle();
					}
					// An amount of 0 gives the card as it is now; the after card adds IntAmount,
					// so a reward of 3 shows the same plot with 3 more pieces.
					GameObject beforeCard = imageManager.GetOriginalPlotGameObjectWithPiecesAdded(game.Player.CurrentOfferPlotName, 0);
					GameObject afterCard = imageManager.GetOriginalPlotGameObjectWithPiecesAdded(game.Player.CurrentOfferPlotName, item.Reward.IntAmount());
					InstantiatePlotOfferObjects(beforeCard, afterCard);
					OfferTitleText.text = loc.Text(bd.LocTitle);
					break;
				case RewardType.levelsToCrop:
					if (game.Player.CurrentOfferPlotName == string.Empty)
					{
						game.Player.CurrentOfferPlotName = offers.GivePlotIDforBundle();
					}
					GameObject beforeCard2 = imageManager.GetOriginalPlotGameObjectWithLevelsAdded(game.Player.CurrentOfferPlotName, 0);
					GameObject afterCard2 = imageManager.GetOriginalPlotGameObjectWithLevelsAdded(game.Player.CurrentOfferPlotName, item.Reward.IntAmount());
					InstantiatePlotOfferObjects(beforeCard2, afterCard2);
					OfferTitleText.text = loc.Text(bd.LocTitle);
					break;
			}

			//Offer Extra Resource
			int i = 1;
			foreach (Reward r in item.ExtraRewards) {
				MakeExtraOfferObjectForBundle(r, i);
				i++;
			}
			OnSaleBadge.SetActive(item.OnSale);
			OnSaleBadgeOfferButton.SetActive(item.OnSale);
		}
	}

	/// <summary>
	/// The three objects are created in order under the same parent, so their sibling order is
	/// before, arrow, after. Each card is moved under the container's child named cardNode with
	/// worldPositionStays false, so it keeps its local layout.
	/// </summary>
	private void InstantiatePlotOfferObjects(GameObject beforeCard, GameObject afterCard)
	{
		m_OfferMainGameObject = InstantiateAndSetParent(GachaMainOfferObject, OfferMainTransform);
		beforeCard.transform.SetParent(m_OfferMainGameObject.transform.Find("cardNode"), false);
		m_OfferMainGameObject2 = InstantiateAndSetParent(GachaArrowObject, OfferMainTransform);
		m_OfferMainGameObject3 = InstantiateAndSetParent(GachaMainOfferObject, OfferMainTransform);
		afterCard.transform.SetParent(m_OfferMainGameObject3.transform.Find("cardNode"), false);
	}

	/// <summary>
	/// Replaces the title and price with the store values that are present; a missing key leaves
	/// the current text unchanged.
	/// </summary>
	public void SetupIAPFromAppStore() {
		IAPItem item;
		if (IAPService.Items.TryGetValue(game.Player.CurrentOfferBundleID.Value, out item)) {
			var store = item.asDictionary();
			if (store.ContainsKey("Title")) {
				OfferTitleText.text = store["Title"];
			}
			if (store.ContainsKey("Price")) {
				OfferPriceText.text = store["Price"];
			}
		}
	}

	/// <summary>
	/// Positions without a slot are skipped silently, while unsupported reward types in a valid
	/// slot are logged.
	/// </summary>
	private void MakeExtraOfferObjectForBundle(Reward r, int pos)
	{
		Transform t;
		if (m_offerExtraResourceTransform.TryGetValue(pos, out t))
		{
			switch (r.Type)
			{
				case RewardType.addToGems:
					m_offerExtraGameObject[pos] = InstantiateAndSetParent(GemExtraOfferObject, t);
					SetExtraOfferText(m_offerExtraGameObject[pos], r.Amount.ToString());
					break;
				case RewardType.addToShoeboxes:
					m_offerExtraGameObject[pos] = InstantiateAndSetParent(ShoeboxExtraOfferObject, t);
					SetExtraOfferText(m_offerExtraGameObject[pos], r.Amount.ToString());
					break;
				case RewardType.multiplyCoins:
					m_offerExtraGameObject[pos] = InstantiateAndSetParent(CoinExtraOfferObject, t);
					SetExtraOfferText(m_offerExtraGameObject[pos], r.Amount.ToString(), r);
					break;
				case RewardType.multiplySeeds:
					m_offerExtraGameObject[pos] = InstantiateAndSetParent(SeedExtraOfferObject, t);
					SetExtraOfferText(m_offerExtraGameObject[pos], r.Amount.ToString(), r);
					break;
				case RewardType.addToTime:
					m_offerExtraGameObject[pos] = InstantiateAndSetParent(TimeExtraOfferObject, t);
					SetExtraOfferText(m_offerExtraGameObject[pos], loc.Text("boots.bundle.addToTime.Text",r.Amount.ToString()));
					break;
				default:
					Debuggable.debug(this, "Invalid IAP Extra RewardType : " + r);
					break;
			}
			
		}
	}

	/// <summary>
	/// The reward is passed only for coin and seed multipliers; the other callers leave it null.
	/// </summary>
	void SetExtraOfferText(GameObject g, string s, Reward reward = null)
	{
		OfferResourceItem t = g.GetComponent<OfferResourceItem>();
		t.SetResourceText(s, reward);
	}

	/// <summary>
	/// Reads m_OfferMainGameObject, so it must be called after that field is assigned for the new
	/// offer.
	/// </summary>
	void SetMainOfferTexts(string title, string desc, Reward reward = null)
	{
		OfferTitleText.text = title;
		OfferResourceItem t = m_OfferMainGameObject.GetComponent<OfferResourceItem>();
		t.SetResourceText(desc, reward);
	}

	/// <summary>
	/// Instantiation goes through the injected instantiator, and SetParent with false keeps the
	/// prefab's local position and scale under the new parent.
	/// </summary>
	GameObject InstantiateAndSetParent(GameObject prefab, Transform t)
	{
		GameObject g = instantiator.Instantiate(prefab);
		g.transform.SetParent(t , false);
		return g;
	}

	/// <summary>
	/// The main fields still hold their destroyed objects afterwards; only the extras dictionary is
	/// emptied.
	/// </summary>
	void CleanUpPreviousOffer()
	{
		if (m_OfferMainGameObject != null)
			m_OfferMainGameObject.DestroyAndNotify();
		if (m_OfferMainGameObject2 != null)
			m_OfferMainGameObject2.DestroyAndNotify();
		if (m_OfferMainGameObject3 != null)
			m_OfferMainGameObject3.DestroyAndNotify();
		foreach (GameObject extra in m_offerExtraGameObject.Values)
		{
			extra.DestroyAndNotify();
		}
		m_offerExtraGameObject.Clear();
	}

	/// <summary>
	/// Nothing is bought while the offer is off or the bundle is unknown.
	/// </summary>
	public void Buy()
	{
		IAPItem item;
		if (game.OfferOn.Value && IAPService.Items.TryGetValue(game.Player.CurrentOfferBundleID.Value, out item))
		{
			//if it is a crop event offer then need to add the plot name to it's reward before purchasing so it is send to server on IAPTransaction
			if (item.Reward.isCropReward())
			{
				// This writes the plot name onto the reward of the shared IAPItem taken from
				// IAPService.Items, not onto a copy.
				item.Reward.PlotName = game.Player.CurrentOfferPlotName;
			}
			IAPs.BuyIAP(item, "offer");
		}
	}

	private void CurrentOfferBought()
	{
		// The menu is closed before the objects are cleared, and setting the timer to 0 pushes a
		// new value to the countdown label.
		game.UI.CloseOfferMenu("offerBought");
		CleanUpPreviousOffer();
		game.Player.OfferTimer.Value = 0;
	}

	/// <summary>
	/// Only the main, arrow and after objects are rebuilt; extra rewards and texts stay as they
	/// were.
	/// </summary>
	private void RefreshCropOfferImages()
	{
		IAPItem item;
		if (IAPService.Items.TryGetValue(game.Player.CurrentOfferBundleID.Value, out item) && item.Reward.isCropReward())
		{
			if (m_OfferMainGameObject != null)
				m_OfferMainGameObject.DestroyAndNotify();
			if (m_OfferMainGameObject2 != null)
				m_OfferMainGameObject2.DestroyAndNotify();
			if (m_OfferMainGameObject3 != null)
				m_OfferMainGameObject3.DestroyAndNotify();

			if (item.Reward.Type == RewardType.levelsToCrop)
			{
				GameObject beforeCard = imageManager.GetOriginalPlotGameObjectWithLevelsAdded(game.Player.CurrentOfferPlotName, 0);
				GameObject afterCard = imageManager.GetOriginalPlotGameObjectWithLevelsAdded(game.Player.CurrentOfferPlotName, item.Reward.IntAmount());
				InstantiatePlotOfferObjects(beforeCard, afterCard);
			} else if (item.Reward.Type == RewardType.uniqueGachaPieces) {
				GameObject beforeCard = imageManager.GetOriginalPlotGameObjectWithPiecesAdded(game.Player.CurrentOfferPlotName, 0);
				GameObject afterCard = imageManager.GetOriginalPlotGameObjectWithPiecesAdded(game.Player.CurrentOfferPlotName, item.Reward.IntAmount());
				InstantiatePlotOfferObjects(beforeCard, afterCard);
			}	
		}
	}

}
