/*
 * Drives the daily login menu and its crop bundle popup from reactive streams on the daily login,
 * IAP and game services. Start sets up all subscriptions, and AddTo(this) ties each one to this
 * component's lifetime. Sync status shows the loading and failed panels, clears the reward grid
 * while syncing, and rebuilds the grid after a success. The selected day and claim availability
 * drive the claim button, and each claimed reward spawns a short-lived notification. A non-empty
 * offered crop name rebuilds the popup's main image and extra reward slots. Purchases use one
 * fixed product ID, and completing that product closes the popup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UniRx;
using UniRx.Triggers;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using Ext;
using Big;
using Firebase.Analytics;

public class DailyLoginUIManager : MonoBehaviour {
	[Inject]
	DailyLoginService daily;
	[Inject]
	GameInstantiator instantiator;
	[Inject]
	PlayerData player;
	[Inject]
	GameService game;
	[Inject]
	LocalizationService loc;
	[Inject]
	TimeService timeService;
	[Inject]
	IAPService IAPs;
	[Inject]
	GachaService gacha;

	[SerializeField] GameObject LoadingTimeFromServer;
	[SerializeField] GameObject FailedToLoadTimeFromServer;
	[SerializeField] GameObject SuccesfullyLoaded;
	[SerializeField] GameObject DailyMenuItemPrefab;
	[SerializeField] Transform DailyMenuContentNode;
	[SerializeField] Button ClaimRewardButton;
	[SerializeField] Text ClaimButtonText;
	[SerializeField] GameObject DailyMenu;
	[SerializeField] Text MonthText;
	[SerializeField] GameObject DebugButton;

	[SerializeField] Transform NotificationNode;
	[SerializeField] RandomClip NotificationSound;
	[SerializeField] GameObject NotificationPrefab;

	[SerializeField] GameObject UnClaimedRewardIndicator;

	[SerializeField] MasteryCardImageManager imageManager;

	[SerializeField] GameObject CoinExtraOfferObject;
	[SerializeField] GameObject GemExtraOfferObject;
	[SerializeField] GameObject SeedExtraOfferObject;
	[SerializeField] GameObject ShoeboxExtraOfferObject;
	[SerializeField] GameObject TimeExtraOfferObject;
	[SerializeField] Transform OfferMainTransform;
	[SerializeField] Transform OfferResource1Transform;
	[SerializeField] Transform OfferResource2Transform;
	[SerializeField] Transform OfferResource3Transform;
	[SerializeField] Transform OfferResource4Transform;

	[SerializeField] Text OfferTitleText;
	[SerializeField] Text PriceText;
	[SerializeField] Text CropNameForBuyPopup;
	[SerializeField] Text DescTextForBuyPopup;
	[SerializeField] GameObject OnSaleBadge;


	/// <summary>
	/// Maps slot numbers 1 to 4 to the parents for extra bundle rewards. Start fills it, so rewards
	/// at any other position, or arriving before Start, get no slot and are not shown.
	/// </summary>
	Dictionary<int, Transform> m_offerExtraResourceTransform = new Dictionary<int, Transform>();
	/// <summary>
	/// Holds the extra reward objects currently shown, keyed by slot. CleanUpPreviousOffer destroys
	/// and empties it before a new offer is built.
	/// </summary>
	Dictionary<int, GameObject> m_offerExtraGameObject = new Dictionary<int, GameObject>();

	/// <summary>
	/// Main crop image of the current offer. CreateCropBuyPopUp and RefreshCropBuyPopUpImage each
	/// destroy the old one before assigning a new one.
	/// </summary>
	GameObject m_OfferMainGameObject;

	/// <summary>
	/// Set while a grid build is pending, so a Success status arriving during the one-frame
	/// deferred rebuild does not start a second build. InstantiateItems clears it.
	/// </summary>
	bool instantiating = false;

	void Start() {
		DebugButton.SetActive(game.settings.DebugBuild);
		m_offerExtraResourceTransform [1] = OfferResource1Transform;
		m_offerExtraResourceTransform [2] = OfferResource2Transform;
		m_offerExtraResourceTransform [3] = OfferResource3Transform;
		m_offerExtraResourceTransform [4] = OfferResource4Transform;
		SuccesfullyLoaded.SetActive (false);
		MonthText.gameObject.SetActive (false);
		daily.TimeSyncStatus.Select (status => status == DailyLoginService.SyncStatus.Syncing).SubscribeToActive (LoadingTimeFromServer).AddTo (this);
		daily.TimeSyncStatus.Select (status => status == DailyLoginService.SyncStatus.Fail).SubscribeToActive(FailedToLoadTimeFromServer).AddTo (this);
		// The grid is built one frame after the status becomes Success, not on the frame it
		// changes.
		daily.TimeSyncStatus.Where (status => status == DailyLoginService.SyncStatus.Success).DelayFrame (1).Subscribe (_ => SetupItems()).AddTo (this);
		daily.CurrentDateTime.Select (current => current.ToString("MMMM", CultureInfo.InvariantCulture)).Subscribe (month => SetMonthText(month)).AddTo (this);
		daily.DailyClaimed.Subscribe (itm => VisualizeReward(itm)).AddTo (this);
		// The claim button is enabled only when a claim is available and the selected day is the
		// next step. For example, with step 3 already claimed, only day 4 enables it.
		Observable
			.CombineLatest(daily.CurrentSelected, daily.ClaimAvailable, (current, avail) => avail && current.Day == (player.DailyLoginStep.Value + 1))
			.SubscribeToInteractable(ClaimRewardButton)
			.AddTo(this);
		daily.CurrentSelected.DelayFrame (1).Select (current => getClaimButtonText(current)).SubscribeToText (ClaimButtonText).AddTo(this);

		daily.FailedToSyncMessage.Subscribe (failed => game.UI.MakeNotificationBannerObject(failed)).AddTo (this);
		DailyMenu.OnEnableAsObservable ().Subscribe (_ => DailyMenuOpened()).AddTo (this);
		daily.ClaimAvailable.SubscribeToActive (UnClaimedRewardIndicator).AddTo (this);
		// Each new sync removes the old grid, so days are never shown from a stale time. The
		// Success handler above builds it again.
		daily.TimeSyncStatus.Where (syncStatus => syncStatus == DailyLoginService.SyncStatus.Syncing).Subscribe (_ => ClearItems()).AddTo (this);
		IAPs.ProductDataFetched.Subscribe (_ => getDirectCropPurchasePriceText()).AddTo (this);
		// Only completions of the bundle product close the popup. A crop reward must match the
		// crop currently offered, while non-crop rewards always pass.
		IAPs.IAPCompleted.Select (iapTrans => iapTrans.Item)
			.Where (itm => itm.ProductID == "com.selnevan.boots.bundle.levelup4")
			.Where (itm => (itm.Reward.isCropReward () && itm.Reward.PlotName == daily.BuyCropName.Value) || !itm.Reward.isCropReward ())
			.Subscribe (_ => CurrentCropOfferBought ()).AddTo (this);
		// An empty crop name means no offer, so these three streams skip it.
		daily.BuyCropName.Where (crop => crop != string.Empty).Subscribe (crop => CreateCropBuyPopUp (crop)).AddTo (this);
		daily.BuyCropName.Where (crop => crop != string.Empty).Select (crop => loc.Text ("dailylogin.Offer.BuyNewCropInfoText", loc.Text ("Plots." + crop))).SubscribeToText (DescTextForBuyPopup).AddTo (this);
		daily.BuyCropName.Where (crop => crop != string.Empty).Select (crop => loc.Text ("Plots." + crop)).SubscribeToText (CropNameForBuyPopup).AddTo (this);
		// Reopening the popup refreshes only the main crop image. The extra slots and title stay
		// as CreateCropBuyPopUp left them.
		game.UI.DailyCropBuyMenu.OnEnableAsObservable ().Select (_ => daily.BuyCropName.Value).Where (crop => crop != string.Empty).Subscribe (crop => RefreshCropBuyPopUpImage (crop)).AddTo (this);
	}

	void getDirectCropPurchasePriceText()
	{
		IAPItem iapitem;
		// Runs whenever product data is fetched. A missing Price or Title key leaves the previous
		// text in place.
		if (IAPService.Items.TryGetValue ("com.selnevan.boots.bundle.levelup4", out iapitem))
		{
			Dictionary<string,string> dict = iapitem.asDictionary();
			if (dict.ContainsKey ("Price"))
			{
				PriceText.text = dict ["Price"];
			}
			if (dict.ContainsKey ("Title"))
			{
				OfferTitleText.text =  dict ["Title"];
			}

			OnSaleBadge.SetActive (iapitem.OnSale);
		}

	}

	/// <summary>
	/// Re-syncs time on menu open. After a success, it waits until more than 10 minutes have passed
	/// since the last fetch, measured as ticks from NowUTC. After Fail or NotSynced it always
	/// re-syncs. While Syncing it does nothing.
	/// </summary>
	void DailyMenuOpened() {
		if (daily.TimeSyncStatus.Value == DailyLoginService.SyncStatus.Success) {
			double MinFromLastFetch;
			TimeSpan FromServerTimeToNow = new TimeSpan (timeService.NowUTC ().Ticks - daily.LastFetchedTimeTics);
			MinFromLastFetch = FromServerTimeToNow.TotalMinutes;
			if(MinFromLastFetch > 10)
			{
				daily.UpdateTimeFromServer ();
			}
		}
		else if(daily.TimeSyncStatus.Value == DailyLoginService.SyncStatus.Fail || daily.TimeSyncStatus.Value == DailyLoginService.SyncStatus.NotSynced)
		{
			daily.UpdateTimeFromServer ();
		}
	}

	void SetupItems() {
		if (!instantiating) {
			instantiating = true;
			// When old children exist, they are cleared and the build runs next frame;
			// instantiating stays true across that frame.
			if (DailyMenuContentNode.childCount > 0) {
				ClearItems();
				Observable.NextFrame().Subscribe(_ => InstantiateItems()).AddTo(this);
			} else {
				InstantiateItems();
			}
		}
		
	}

	void InstantiateItems() {
		// Builds one item per day from 1 to MAX_STEPS inclusive, so daily.Items must contain every
		// key in that range.
		for (int i = 1; i <= DailyLoginService.MAX_STEPS; i++) {
			GameObject newItem = instantiator.Instantiate(DailyMenuItemPrefab);
			newItem.transform.SetParent(DailyMenuContentNode, false);
			newItem.GetComponent<DailyLoginBonusItem>().Init(daily.Items[i],i);
		}
		SuccesfullyLoaded.SetActive (true);
		MonthText.gameObject.SetActive (true);
		instantiating = false;
	}

	void ClearItems() {
		// Copies the children to an array first, so destroying them does not change the collection
		// being looped over.
		GameObject[] children = DailyMenuContentNode.gameObject.Children ().ToArray ();
		for(int i = 0; i < children.Count(); i++) {
			children[i].DestroyAndNotify();
		}
		SuccesfullyLoaded.SetActive (false);
		MonthText.gameObject.SetActive (false);
	}

	/// <summary>
	/// The month name comes from InvariantCulture, for example the key
	/// "dailylogin.Main.Month.January". A lookup exception is logged and the old text is kept.
	/// </summary>
	void SetMonthText(string month) {
		try {
			MonthText.text = loc.Text ("dailylogin.Main.Month." + month);
		} catch (Exception e) {
			Debuggable.debug (this, "Failed to localise and set month in daily rewards " + e.Message);
		}
	}

	/// <summary>
	/// The checks run in order: days up to the step are already claimed, then the next day if
	/// claimable, then unavailable days, then a countdown. For the countdown, extraDay is 0 if a
	/// claim was made today (same day of month) and 1 otherwise. With step 3 and a claim today, day
	/// 6 shows 6-3-0 = 3. Without a claim today it shows 2.
	/// </summary>
	string getClaimButtonText(DailyLoginBonusItem itm) {
		if (itm.Day <= player.DailyLoginStep.Value) {
			return loc.Text ("dailylogin.Main.ClaimButton.Already");
		} else if (itm.Day == (player.DailyLoginStep.Value + 1) && daily.ClaimAvailable.Value) {
			return loc.Text ("dailylogin.Main.ClaimButton");
		} else if (itm.Unavailable) {
			return loc.Text ("dailylogin.Main.ClaimButton.Unavailable");
		} else {
			int extraDay = (player.DailyClaimedTimeStamp.Value != 0 && daily.ClaimedDateTime.Value.Day == daily.CurrentDateTime.Value.Day) ? 
				0 : 1;
			int daysUntil = itm.Day - player.DailyLoginStep.Value - extraDay;
			return loc.Text ("dailylogin.Main.ClaimButton.Days", daysUntil);
		}
	}

	/// <summary>
	/// Text and image are built in separate try blocks, so a failure in one still shows the other.
	/// The text can end up empty and the image null. Coin and seed rewards show the gain as After
	/// minus Before. Any type without a case keeps an empty string.
	/// </summary>
	void VisualizeReward(DailyRewardNotificationData itm) {
		GameObject newItm = instantiator.Instantiate(NotificationPrefab);
		newItm.transform.SetParent (NotificationNode, false);
		string notification = string.Empty;
		RewardGiven rg = itm.RewardGiven;
		try {
			switch (rg.Reward.Type) {
			case RewardType.multiplyCoins:
				BigDouble coinProfit = rg.After - rg.Before;
				notification = loc.Text ("dailylogin.Reward.multiplyCoins", BigString.ToString (coinProfit));
				break;
			case RewardType.multiplySeeds:
				BigDouble seedProfit = rg.After - rg.Before;
				notification = loc.Text ("dailylogin.Reward.multiplySeeds", BigString.ToString (seedProfit));
				break;
			case RewardType.addToShoeboxes:
				notification = loc.Text ("dailylogin.Reward.addToShoeboxes", rg.Reward.IntAmount().ToString());
				break;
			case RewardType.addToGems:
				notification = loc.Text ("dailylogin.Reward.addToGems", rg.Reward.IntAmount().ToString());
				break;
			case RewardType.addToHours:
			case RewardType.addToTime:
				notification = loc.Text ("dailylogin.Reward.addToHours", rg.Reward.IntAmount().ToString());
				break;
			case RewardType.multiplyGlobal:
				notification = loc.Text ("CODE.Booster.Global.Profit.Text", rg.Reward.IntAmount().ToString());
				break;
			case RewardType.addToExp:
				notification = loc.Text("dailylogin.Reward.addToExp", rg.Reward.IntAmount().ToString());
				break;
			case RewardType.randomGachaPieces:
			case RewardType.uniqueGachaPieces:
				if (itm.NewCrop)
				{
					notification = loc.Text ("dailylogin.Reward.addToCrop.New", loc.Text("Plots." + itm.CropName));
				}
				else
				{
					notification = loc.Text ("dailylogin.Reward.addToCrop", rg.Reward.IntAmount(), loc.Text("Plots." + itm.CropName));
				}
				break;
			}
		} catch (Exception e) {
			Debuggable.debug (this, "Failed to localize daily reward item " + e.Message);
		}

		GameObject newImage = null;
		try {
			switch(rg.Reward.Type)
			{
			case RewardType.randomGachaPieces:
			case RewardType.uniqueGachaPieces:
			case RewardType.levelsToCrop:
				// Crop rewards, including levelsToCrop, load the crop's own UI prefab by name.
				// Every other type loads the prefab named by ImgPrefab.
				newImage = instantiator.Instantiate("PlantItems/plantUi" + itm.CropName);
				break;
				
			default:
				newImage = instantiator.Instantiate("loginBonusPrefabs/" + itm.ImgPrefab);
				break;
			}
		} catch (Exception e) {
			Debuggable.debug (this, "Failed to instantiate daily reward notification img " + e.Message);
		}

		newItm.GetComponent<NotificationItemPlant> ().SetupNotification (notification, NotificationSound, newImage);
		GameObject.Destroy (newItm.gameObject, 3.0F);
	}

	/// <summary>
	/// Clears the previous offer, then builds the new one. Only a levelsToCrop main reward produces
	/// an image and replaces the title. Extra rewards are numbered from 1 in ExtraRewards order, so
	/// a fifth extra finds no slot.
	/// </summary>
	void CreateCropBuyPopUp(string plotName) {
		CleanUpPreviousOffer ();
		IAPItem iapitem;
		if (IAPService.Items.TryGetValue ("com.selnevan.boots.bundle.levelup4", out iapitem)) {
			switch (iapitem.Reward.Type) {
			case RewardType.levelsToCrop:
				m_OfferMainGameObject = imageManager.GetOriginalPlotGameObjectWithLevelsAdded (plotName, iapitem.Reward.IntAmount ());
				m_OfferMainGameObject.transform.SetParent (OfferMainTransform, false);
				OfferTitleText.text = loc.Text ("boots.bundle.consumable");
				break;
			default:
				break;
			}

			int count = 1;
			foreach (Reward reward in iapitem.ExtraRewards) {
				MakeExtraOfferObjectForBundle (reward, count);
				count++;
			}
		}
	}

	/// <summary>
	/// Replaces only the main image, using the same product and reward type rule as
	/// CreateCropBuyPopUp.
	/// </summary>
	void RefreshCropBuyPopUpImage(string plotName) {
		if (m_OfferMainGameObject != null)
		{
			m_OfferMainGameObject.DestroyAndNotify ();
		}
		IAPItem iapitem;
		if (IAPService.Items.TryGetValue ("com.selnevan.boots.bundle.levelup4", out iapitem)) {
			switch (iapitem.Reward.Type) {
			case RewardType.levelsToCrop:
				m_OfferMainGameObject = imageManager.GetOriginalPlotGameObjectWithLevelsAdded (plotName, iapitem.Reward.IntAmount ());
				m_OfferMainGameObject.transform.SetParent (OfferMainTransform, false);
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// Coin and seed rewards pass the reward through so the resource item receives it with the
	/// amount. Time rewards wrap the amount in localized text.
	/// </summary>
	void MakeExtraOfferObjectForBundle(Reward r, int pos) {
		Transform parentTransform;
		if (m_offerExtraResourceTransform.TryGetValue (pos, out parentTransform)) {
			switch (r.Type) {
			case RewardType.multiplyCoins:
				m_offerExtraGameObject [pos] = InstantiateAndSetParent (CoinExtraOfferObject, parentTransform);
				SetExtraOfferText (m_offerExtraGameObject [pos], r.Amount.ToString(), r);
				break;
			case RewardType.multiplySeeds:
				m_offerExtraGameObject [pos] = InstantiateAndSetParent (SeedExtraOfferObject, parentTransform);
				SetExtraOfferText (m_offerExtraGameObject [pos], r.Amount.ToString(), r);
				break;
			case RewardType.addToShoeboxes:
				m_offerExtraGameObject [pos] = InstantiateAndSetParent (ShoeboxExtraOfferObject, parentTransform);
				SetExtraOfferText (m_offerExtraGameObject [pos], r.Amount.ToString());
				break;
			case RewardType.addToTime:
				m_offerExtraGameObject [pos] = InstantiateAndSetParent (TimeExtraOfferObject, parentTransform);
				SetExtraOfferText (m_offerExtraGameObject [pos], loc.Text("boots.bundle.addToTime.Text",r.Amount.ToString()));
				break;
			case RewardType.addToGems:
				m_offerExtraGameObject [pos] = InstantiateAndSetParent (GemExtraOfferObject, parentTransform);
				SetExtraOfferText (m_offerExtraGameObject [pos], r.Amount.ToString());
				break;
			default:
				Debuggable.debug (this, "Invalid IAP Extra RewardType : " + r);
				break;
			}
		}
	}

	/// <summary>
	/// g must carry an OfferResourceItem component.
	/// </summary>
	void SetExtraOfferText (GameObject g, string s, Reward reward = null) {
		OfferResourceItem resourceItem = g.GetComponent<OfferResourceItem>();
		resourceItem.SetResourceText (s, reward);
	}

	GameObject InstantiateAndSetParent(GameObject prefab, Transform t) {
		GameObject instantiatedObject = instantiator.Instantiate(prefab);
		instantiatedObject.transform.SetParent(t, false);
		return instantiatedObject;
	}

	void CleanUpPreviousOffer() {
		if (m_OfferMainGameObject != null) {
			m_OfferMainGameObject.DestroyAndNotify ();
		}
		// A reward type without a case leaves its slot empty, so the keys can have gaps.
		foreach (GameObject extra in m_offerExtraGameObject.Values) {
			extra.DestroyAndNotify ();
		}
		// Emptying the dictionary stops the next cleanup from destroying these objects a second
		// time.
		m_offerExtraGameObject.Clear ();
	}


	public void ClaimReward() {
		daily.ClaimReward();
	}

	/// <summary>
	/// For a crop reward, the plot name is set to the crop of the current new-crop purchase before
	/// buying, with "dailyLogin" as the purchase source.
	/// </summary>
	public void BuyReward() {
		IAPItem iapitem;
		if(IAPService.Items.TryGetValue ("com.selnevan.boots.bundle.levelup4", out iapitem)) {

			if(iapitem.Reward.isCropReward() == true)
			{
				iapitem.Reward.PlotName = daily.CurrentlyPurchasedNewCrop.Item.CropName;
			}

			IAPs.BuyIAP (iapitem, "dailyLogin");
		}
	}

	void CurrentCropOfferBought () {
		game.UI.CloseDailyCropBuyMenu ("dailyCropBought");
	}
}

/// <summary>
/// Data read by VisualizeReward. CropName gives the crop text and image path, ImgPrefab gives the
/// image for other rewards, and NewCrop picks the new-crop message. Purchased is not read in this
/// file.
/// </summary>
public class DailyRewardNotificationData {
	public RewardGiven RewardGiven;
	public string CropName;
	public string ImgPrefab;
	public bool Purchased;
	public bool NewCrop;
}
