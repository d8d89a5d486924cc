/*
 * Drives the mailbox screen, which lists gifts received and friends who can be sent a gift. Start
 * subscribes to streams from the injected services, such as list counts, Facebook fetch flags,
 * connectivity and a blocking flag, and uses them to set which panels show and which controls can
 * be clicked. The gifting service's ReceiveItems and SendItems lists are shared state: on refresh
 * signals this class destroys their entries, clears them and instantiates new rows. When a reward
 * is given, a localized banner is shown and up to ten particles fly toward the HUD, one per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class GiftingManager : MonoBehaviour {
	[Inject]
	private GiftingService gifting;
	[Inject]
	private GameService game;
	[Inject]
	private FacebookService facebook;
	[Inject]
	protected readonly GameInstantiator instantiator;
	[Inject]
	private SessionStartService session;
	[Inject]
	private LocalizationService loc;
	[Inject]
	private TimeService timeService;
	public Button OpenAllButton;
	public Button SendToAllButton;
	public GameObject ReceiveGiftListItem;
	public Transform ReceiveGiftTransform;
	public GameObject SendGiftListItem;
	public Transform SendGiftTransform;
	public GameObject NoNewMailItem;
	public GameObject NoMailToSend;
	public GameObject ConnectedToFacebook;
	public GameObject NotConnectedToFacebook;
	public GameObject LoadingIndicator;
	public GameObject InputBlocker;
	public GameObject NoConnection;
	public Text MoleGiftCounter;
	public Toggle InboxToggle;
	public Toggle SendboxToggle;
	public Button MoleButtonIdle;
	public Button MoleButtonNewMail;
	public Button BackButtonSpecial;
	public GameObject DeveloperGift;

	void Start()
	{
	    // The empty-inbox placeholder shows only when the list is empty, both Facebook fetch flags
	    // are true and the connection is up; ObserveCountChanged(true) emits the current count at
	    // once, but CombineLatest emits nothing until every source has produced a value.
	    gifting.ReceiveItems
	        .ObserveCountChanged(true)
	        .CombineLatest(
	            facebook.PlayerDataFetched, (count, dataFetched) => count == 0 && dataFetched)
	        .CombineLatest(
	            facebook.GiftsFetched, (countZeroAndDataFetched, giftsFetched) => countZeroAndDataFetched && giftsFetched)
	        .CombineLatest(
	            game.InternetConnectionAvailable, (countZeroAndDatasFetched, avail) => countZeroAndDatasFetched && avail)
	        .Subscribe(countZeroAndDatasFetchedAnHasConnection =>
	        {
	            NoNewMailItem.SetActive(countZeroAndDatasFetchedAnHasConnection);
                /*Temporary hack trying to solve the order issue */
                NoNewMailItem.transform.SetAsLastSibling();
	        })
	        .AddTo(this);

	    // Counts start driving the mole buttons only after the entry point has been shown; exactly
	    // one button is active per count, e.g. 3 gifts show the new-mail button with "3" and 0
	    // shows the idle one.
	    game.UI.ShowMoleEntryPoint
	        .Where(show => show)
	        .SelectMany(_ => gifting.ReceiveItems.ObserveCountChanged(true))
	        .Subscribe(count =>
	        {
	            MoleButtonNewMail.gameObject.SetActive(count != 0);
	            MoleButtonIdle.gameObject.SetActive(count == 0);
	            MoleGiftCounter.text = count.ToString();
	        })
	        .AddTo(this);

	    // Open All can be clicked only with at least one received gift and no block in progress.
	    gifting.ReceiveItems
	        .ObserveCountChanged(true)
	        .CombineLatest(
	            gifting.BlockingState, (count, blocking) => count != 0 && !blocking)
	        .Subscribe(countNotZeroAndNotBlocking =>
	        {
	            OpenAllButton.interactable = countNotZeroAndNotBlocking;
	        })
	        .AddTo(this);

        // The placeholder is moved to the end on every change so that it sits after the rows added
        // since.
        gifting.SendItems
            .ObserveCountChanged(true)
            .Subscribe(count =>
            {
                NoMailToSend.SetActive(count == 0);
                NoMailToSend.transform.SetAsLastSibling();
            })
            .AddTo(this);

	    gifting.SendItems
	        .ObserveCountChanged(true)
	        .CombineLatest(
	            gifting.BlockingState, (count, blocking) => count != 0 && !blocking)
	        .Subscribe(countNotZeroAndNotBlocking =>
	        {
	            SendToAllButton.interactable = countNotZeroAndNotBlocking;
	        })
	        .AddTo(this);

	    // Offline state gets its own panel; the loading indicator below stays hidden while
	    // offline.
	    game.InternetConnectionAvailable
	        .Subscribe(avail =>
	        {
	            NoConnection.SetActive(!avail);
	        })
 	       .AddTo(this);

	    // Loading shows while either fetch flag is still false and the device is online.
	    facebook.PlayerDataFetched
	        .CombineLatest(
	            facebook.GiftsFetched, (dataFetched, giftsFetched) => dataFetched && giftsFetched)
	        .CombineLatest(game.InternetConnectionAvailable, (fetched, avail) => !fetched && avail)
	        .Subscribe(notFetchedAndHasInternet =>
	        {
	            LoadingIndicator.SetActive(notFetchedAndHasInternet);
	        })
	        .AddTo(this);

	    facebook.IsLoggedToFacebook
	        .Subscribe(logged =>
	        {
	            ConnectedToFacebook.SetActive(logged);
	            NotConnectedToFacebook.SetActive(!logged);
	        })
	        .AddTo(this);

	    // Blocking disables every row and tab control at once, with no frame delay.
	    gifting.BlockingState
	        .Where(blocking => blocking)
	        .Subscribe(_ => ToggleBlockingState(false))
	        .AddTo(this);
	    // Unblocking waits one frame while blocking applies at once, so a block and unblock in the
	    // same frame cannot leave buttons clickable in between; a block since then keeps them off.
	    gifting.BlockingState
	        .Where(blocking => !blocking)
	        .DelayFrame(1)
	        .Where(_ => !gifting.BlockingState.Value)
            .Subscribe(_ => ToggleBlockingState(true))
            .AddTo(this);

	    // Both mole buttons are locked while a sun or harvest event is running.
	    game.SunEventOn
	        .CombineLatest(
	            game.m_hm.HarvestEventOnGoing, (sunOn, harvestOn) => sunOn || harvestOn)
	        .Subscribe(eventOn =>
	        {
	            MoleButtonIdle.interactable = !eventOn;
	            MoleButtonNewMail.interactable = !eventOn;
	        })
	        .AddTo(this);

	    // Both lists are rebuilt from scratch, while AddToSendUI only appends friends who are not
	    // yet listed.
	    gifting.RefreshUI
	        .Where(refresh => refresh)
	        .Subscribe(_ =>
	        {
	            RefreshGifts();
	            RefreshSendList();
	        })
	        .AddTo(this);

	    gifting.AddToSendUI
	        .Where(refresh => refresh)
	        .Subscribe(_ =>
	        {
	            AddNewFriendFarmersAsSendItems();
	        })
	        .AddTo(this);

	    session.ShowDailySendGift
	        .Where(show => show)
	        .Subscribe(_ => ShowDailySendTab())
	        .AddTo(this);

	    // On logout both lists are emptied and their row objects destroyed.
	    facebook.IsLoggedToFacebook
	        .Where(isLogged => !isLogged)
	        .Subscribe(_ =>
	        {
	            ClearCurrentGiftList();
	            ClearCurrentSendList();
	        })
	        .AddTo(this);

        // Two subscriptions to the same stream run in the order made, banner first and then
        // particles.
        gifting.GiftRewardGiven
            .Subscribe(GiftNotification)
            .AddTo(this);

        gifting.GiftRewardGiven
            .Subscribe(SpawnParticles)
            .AddTo(this);
	}

    public SlerpManager GemSlerp;
    public SlerpManager CoinSlerp;
    public SlerpManager SeedSlerp;
    public SlerpManager ShoeboxSlerp;

    /// <summary>
    /// Multiplier rewards report the gain as After minus Before, since the amount is a factor and
    /// not a count; additive rewards report IntAmount. addToHours and addToTime share one text key,
    /// and none or any unlisted type shows no banner.
    /// </summary>
    private void GiftNotification(RewardGiven r)
    {
        switch (r.Reward.Type)
        {
            case RewardType.none: break;

            case RewardType.addToGems:
                game.UI.MakeNotificationBannerObject(loc.Text("mailbox.Gift.addToGems", r.Reward.IntAmount().ToString()));
                break;

            case RewardType.multiplySeeds:
                var seedAdded = r.After - r.Before;
                game.UI.MakeNotificationBannerObject(loc.Text("mailbox.Gift.multiplySeeds", Big.BigString.ToString(seedAdded, 2)));
                break;

            case RewardType.multiplyCoins:
                var coinAdded = r.After - r.Before;
                game.UI.MakeNotificationBannerObject(loc.Text("mailbox.Gift.multiplyCoins", Big.BigString.ToString(coinAdded, 2)));
                break;

            case RewardType.addToHours:
            case RewardType.addToTime:
                game.UI.MakeNotificationBannerObject(loc.Text("mailbox.Gift.addToTime", r.Reward.IntAmount().ToString()));
                break;

            case RewardType.addToShoeboxes:
                game.UI.MakeNotificationBannerObject(loc.Text("mailbox.Gift.addToShoeboxes", r.Reward.IntAmount().ToString()));
                break;

        }
    }

    /// <summary>
    /// Additive rewards spawn one particle per unit and multipliers a flat 10, both capped at 10
    /// later; e.g. 25 gems give 10 particles and 3 shoeboxes give 3. Other types spawn none.
    /// </summary>
    private void SpawnParticles(RewardGiven rewardGiven)
    {
        switch (rewardGiven.Reward.Type)
        {
            case RewardType.addToGems:
                SlerpRewardParticles(GemSlerp, rewardGiven, rewardGiven.Reward.IntAmount());
                break;
            case RewardType.multiplySeeds:
                SlerpRewardParticles(SeedSlerp, rewardGiven, 10);
                break;
            case RewardType.multiplyCoins:
                SlerpRewardParticles(CoinSlerp, rewardGiven, 10);
                break;
            case RewardType.addToShoeboxes:
                SlerpRewardParticles(ShoeboxSlerp, rewardGiven, rewardGiven.Reward.IntAmount());
                break;
        }
    }

    private void SlerpRewardParticles(SlerpManager sm, RewardGiven rewardGiven, int amount)
    {
        // capping particles count to 10
        amount = Mathf.Min(amount, 10);

        // One particle per frame for amount frames, e.g. 4 particles over 4 frames; an amount of 0
        // spawns nothing. AddTo stops pending spawns if this object is destroyed.
        Observable
            .IntervalFrame(1)
            .Take(amount)
            .Subscribe(_ =>
            {
                // With no source transform, particles start from this manager's own position.
                sm.SlerpFromHud(rewardGiven.SlerpTransform == null ? transform.position : rewardGiven.SlerpTransform.position);
            })
            .AddTo(this);
    }

	public void OpenAllGifts()
	{
		// Runs as a coroutine on this component, so it stops if this GameObject is deactivated or
		// destroyed.
		StartCoroutine(gifting.OpenGiftsOneByOne());
	}

	public void SendGiftAllFriends()
	{
		gifting.SendGiftAllFriends();
	}

	public void SendAppRequestFromGiftingMenu()
	{
		gifting.AppRequestFromGiftingFB();
	}

	// --- RECEIVE ITEMS --- //

	private void RefreshGifts()
	{
		// The list is emptied first, then developer gifts are added before Facebook gifts, which
		// fixes their order. Except drops gifts already opened and also collapses duplicate IDs.
		ClearCurrentGiftList();
		List<string> receiveableGifts = gifting.GetMoleGifts()
			.Except(game.Player.MoleGiftsOpened)
			.ToList();
		if(receiveableGifts != null) {
			for(int i = 0; i < receiveableGifts.Count; i++) {
				CreateMoleGiftMenuItem(receiveableGifts[i]);
			}
		}
		List<object> gifts = facebook.GetGifts();
		if (gifts != null) {
			foreach (Dictionary<string, object> item in gifts) {
				string fromID = string.Empty;
				string fromName = string.Empty;
				string giftID = string.Empty;
				object sender;
				// An entry without "from" keeps empty sender ID and name, so all such entries
				// share the ID "" and merge into one row.
				if (item.TryGetValue("from", out sender)) {
					fromName = (string)((Dictionary<string, object>)sender) ["name"];
					fromID = (string)((Dictionary<string, object>)sender) ["id"];
				}
				giftID = (string)item ["id"];
				CreateGiftMenuItem(fromID, fromName, giftID);
			}
		}
	}

	/// <summary>
	/// Each row's GameObject is destroyed before the list is cleared; entries that compare equal to
	/// null are skipped.
	/// </summary>
	private void ClearCurrentGiftList()
	{
		for(int i = 0; i < gifting.ReceiveItems.Count; i++) {
			if(gifting.ReceiveItems[i] != null) {
				gifting.ReceiveItems[i].gameObject.DestroyAndNotify();
			}
		}

		gifting.ReceiveItems.Clear();
	}

    /// <summary>
    /// Gifts are grouped by sender: a second gift from the same FromID adds its gift ID to the
    /// existing row instead of adding a row, e.g. two gifts from one friend give one row holding
    /// two IDs. The reward is randomized once per row.
    /// </summary>
    private void CreateGiftMenuItem(string id, string name, string giftID)
    {
        foreach (var itm in gifting.ReceiveItems)
        {
            // don't create new gift item.
            if (itm.Gift.FromID == id)
            {
                itm.Gift.GiftIDs.Add(giftID);
                return;
            }
        }

        GameObject newListItem = instantiator.Instantiate(ReceiveGiftListItem);
        newListItem.transform.SetParent(ReceiveGiftTransform, false);

        GiftMenuItem item = newListItem.GetComponent<GiftMenuItem>();
        Gift gift = new Gift(gifting.RandomizeGift(), id, name, giftID, GiftSenderType.FBFriend);
        // The slerp manager matches the reward type and is null for time rewards.
        item.Setup(gift, GetSlerpManager(gift.data.reward.Type));
        gifting.ReceiveItems.Add(item);
    }

    /// <summary>
    /// Each developer gift gets its own row with no grouping, all under the sender ID "mole".
    /// </summary>
    private void CreateMoleGiftMenuItem(string giftID)
    {
        GameObject newListItem = instantiator.Instantiate(DeveloperGift);
        newListItem.transform.SetParent(ReceiveGiftTransform, false);

        GiftMenuItem item = newListItem.GetComponent<GiftMenuItem>();
        Gift gift = new Gift(gifting.RandomizeGift(), "mole", "Mole", giftID, GiftSenderType.Dev);
        item.Setup(gift, GetSlerpManager(gift.data.reward.Type));
        gifting.ReceiveItems.Add(item);
    }

    /// <summary>
    /// Only the four particle reward types map to a manager; none, time and any other type give
    /// null.
    /// </summary>
    private SlerpManager GetSlerpManager(RewardType rt)
    {
        switch (rt)
        {
            case RewardType.none: break;
            case RewardType.addToGems:
                return GemSlerp;
            case RewardType.addToShoeboxes:
                return ShoeboxSlerp;
            case RewardType.multiplySeeds:
                return SeedSlerp;
            case RewardType.multiplyCoins:
                return CoinSlerp;
        }
        return null;
    }

	// --- SEND ITEMS --- //

	private void RefreshSendList()
	{
		ClearCurrentSendList();

		// Every friend farmer is tried, but only those past the cooldown get a row.
		foreach (KeyValuePair<string, FriendFarmer> friend in game.Player.FriendFarmers) {
			FriendFarmer ff = friend.Value;
			CreateFriendSendListItem(ff);
		}
	}

    private void AddNewFriendFarmersAsSendItems()
    {
        // Only farmer IDs missing from the current send list are tried, so friends skipped earlier
        // for cooldown are checked again here.
        List<string> sendList = gifting.SendItems.Select(itm => itm.GiftItm.ToID).ToList();
        List<string> newFarmerIDs = game.Player.FriendFarmers.Keys.ToList().Except(sendList).ToList();
        for (int i = 0; i < newFarmerIDs.Count; i++)
        {
            FriendFarmer ff;
            if (game.Player.FriendFarmers.TryGetValue(newFarmerIDs[i], out ff))
            {
                CreateFriendSendListItem(ff);
            }
        }
    }

	private void CreateFriendSendListItem(FriendFarmer ff) {
		// GiftTimeStamp is in ticks, so elapsed time is now ticks minus the stamp; with a cooldown
		// of 86400 seconds, a gift sent 20 hours ago gives 72000 seconds and no row. A stamp of 0
		// makes the friend eligible.
		TimeSpan timespan = new TimeSpan(timeService.NowUTC().Ticks - ff.GiftTimeStamp);

		if (timespan.TotalSeconds >= game.settings.GiftSendCooldown) {
			CreateSendMenuItem(ff.Id, ff.Name);
		}
	}

	private void ClearCurrentSendList()
	{
		for(int i = 0; i < gifting.SendItems.Count; i++) {
			if(gifting.SendItems[i] != null) {
				gifting.SendItems[i].gameObject.DestroyAndNotify();
			}
		}
		gifting.SendItems.Clear();
	}

	private void CreateSendMenuItem(string id, string name)
	{
	    // A friend already listed by ToID is not added twice.
	    foreach (var itm in gifting.SendItems)
	    {
            if (itm.GiftItm.ToID == id)
            {
                return;
            }
        }

	    GameObject newListItem = instantiator.Instantiate(SendGiftListItem);
		newListItem.transform.SetParent(SendGiftTransform, false);

		SendGiftMenuItem item = newListItem.GetComponent<SendGiftMenuItem>();
		Gift gift = new Gift(id, name);
		item.Setup(gift);
		gifting.SendItems.Add(item);
	}

	/// <summary>
	/// Each row's root object is expected to carry a Button; the tab toggles and back button follow
	/// the same flag.
	/// </summary>
	private void ToggleBlockingState(bool interactable) {
		foreach (GiftMenuItem item in gifting.ReceiveItems) {
			item.gameObject.GetComponent<Button>().interactable = interactable;
		}

		foreach (SendGiftMenuItem item in gifting.SendItems) {
			item.gameObject.GetComponent<Button>().interactable = interactable;
		}

		InboxToggle.interactable = interactable;
		SendboxToggle.interactable = interactable;
		BackButtonSpecial.interactable = interactable;
	}

	private void ShowDailySendTab()
	{
		// The pop-up time is recorded before the send tab is opened.
		game.Player.GiftsPopUpTimeStamp = timeService.NowUTC().Ticks;
		game.UI.OpenMoleSendTab();
	}
}
