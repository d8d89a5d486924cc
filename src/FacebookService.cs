/*
 * Connects the game to the Facebook SDK: it initializes the SDK, handles login and logout, reads
 * the player's email, picture and friends, loads friend farmers with their pictures, sends app
 * invites and gift requests, and fetches and deletes received gift requests. Control runs from
 * Initialize through FB.Init to OnInitComplete, or from LoginToFacebook to LoginCallback, then
 * OnLoggedIn, RequestPlayersFBData and APICallback. APICallback queues unknown friends and loads
 * them one at a time, then downloads the profile picture, which leads on to GetAllRequests.
 * Outcomes are published through ReactiveProperty flags that other code observes, and the static
 * profile, friends and gifts fields are shared and cleared on logout. Multi-step chains are zipped
 * with a Subject so that each item waits for the previous one to finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FacebookService : IInitializable
{
	public ReactiveProperty<bool> IsLoggedToFacebook = new ReactiveProperty<bool>();

	/// <summary>
	/// Replaced by a sprite built from the downloaded picture once APICallback has loaded it.
	/// </summary>
	public Sprite ProfilePic =  new Sprite();

	/// <summary>
	/// PlayerDataFetched and GiftsFetched are set true one frame after gift requests are parsed,
	/// and are reset on logout.
	/// </summary>
	public ReactiveProperty<bool> PlayerDataFetched = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> GiftsFetched = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> GiftsConsumed = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> GiftsSent = new ReactiveProperty<bool>();
	/// <summary>
	/// Comma-joined recipient chunks whose request succeeded, each followed by a trailing comma.
	/// </summary>
	public ReactiveProperty<string> GiftsSentIDs = new ReactiveProperty<string>();
	
	public ReactiveProperty<bool> LoginStatusResolved = new ReactiveProperty<bool>();

	/// <summary>
	/// Holds the caller's tag from every login attempt, including attempts that stop because the
	/// device is offline.
	/// </summary>
	public ReactiveProperty<string> LoginLocation = new ReactiveProperty<string>("none");

	public ReactiveProperty<string> FBAppInviteAttempt = new ReactiveProperty<string>("none");
	public ReactiveProperty<string> FBAppInviteCallack = new ReactiveProperty<string>("none");
	public ReactiveProperty<string> FBAppInviteSuccess = new ReactiveProperty<string>("none");
		
	[Inject] private SaveLoad saveLoad;
	[Inject] public GameService game;
	[Inject] private LocalizationService localization;

	[Inject(Id = "Root")] private GameObject root;
	
	private UIManager UIm;
	
	private DebugMenuManager m_debugMenu;

	/// <summary>
	/// Forced to each friend ID once that friend's loading ends, whether it succeeded or failed, so
	/// repeated IDs still notify; this drives the queue built in APICallback.
	/// </summary>
	public ReactiveProperty<string> OneNewFriendDataFetched = new ReactiveProperty<string>(String.Empty);
	/// <summary>
	/// Fires once all new friends have been handled; Initialize reacts only to the first value.
	/// </summary>
	private Subject<bool> friendDataSynced = new Subject<bool>();

	/// <summary>
	/// Static, so the first-login work in OnLoggedIn runs once per session until OnLogOut resets
	/// it.
	/// </summary>
	private static bool OnLoggedInCalled;
	private string LastResponse = string.Empty;
	public ReactiveCollection<string> NewFriends;
	private static List<object> friends;
	public static List<object> gifts;
	/// <summary>
	/// Non-null only after the /me request has succeeded; several methods use it as a sign that
	/// player data is loaded.
	/// </summary>
	private static Dictionary<string, string> profile;

	/// <summary>
	/// Prevents a second /me request while one is in flight; APICallback clears it.
	/// </summary>
	private bool m_requestingPlayerData = false;
	
	/// <summary>
	/// Requests id, first name, email, a 120x120 picture and up to 100 friends with their own
	/// pictures.
	/// </summary>
	private string meQueryString = "/me?fields=id,first_name,email,picture.width(120).height(120),friends.limit(100).fields(first_name,id,picture.width(128).height(128))";

	/// <summary>
	/// Comma-separated IDs to hide in the friend selector; while it is empty, no IDs are excluded.
	/// </summary>
	private string FriendSelectorExcludeIds = string.Empty;
	protected string lastResponse = string.Empty;
	protected Texture2D lastResponseTexture;
	
	/// <summary>
	/// Requires a scene object named "menus" with a "debugMenu" child carrying a DebugMenuManager.
	/// </summary>
	public void Initialize()
	{
		UIm = game.UI;
		m_debugMenu = GameObject.Find("menus").transform.Find("debugMenu").GetComponent<DebugMenuManager>();
		disableAndroidDebug();
		if (FB.IsInitialized)
		{
			OnInitComplete();
		}
		else
		{
			FB.Init(OnInitComplete, OnHideUnity);
		}
		
		// Only the first sync signal triggers the friend image pass, ten frames later, and the
		// subscription ends when root is destroyed.
		friendDataSynced.DelayFrame(10).Take(1)
			.TakeUntilDestroy(root).Subscribe(_ => {
				syncFriendImages(game.Player);
			}).AddTo(root);
	}

	private void disableAndroidDebug()
	{
		AndroidJNIHelper.debug = false;
	}
	
	/// <summary>
	/// Runs either directly, when the SDK is already initialized, or as the FB.Init callback; the
	/// forced notify reaches observers even when the value is already true.
	/// </summary>
	private void OnInitComplete()
	{
		disableAndroidDebug();
		Debug.Log($"FB.Init completed: Is user logged in? {FB.IsLoggedIn}");
		if (FB.IsLoggedIn)
		{
			IsLoggedToFacebook.Value = true;
			OnLoggedIn();
		}
		else
		{
			IsLoggedToFacebook.Value = false;
			OnLogOut();
		}
		LoginStatusResolved.SetValueAndForceNotify(true);
	}

	/// <summary>
	/// Freezes game time while the SDK covers the game and restores normal speed when it returns.
	/// </summary>
	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	/// <summary>
	/// When offline it only shows a banner; when already logged in it does nothing further.
	/// </summary>
	public void LoginToFacebook(string LogLocation)
	{
		LoginLocation.Value = LogLocation;
		
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			UIm.MakeNotificationBannerObject(localization.Text("CODE.Facebook.LoginFailed.Text"));
			return;
		}
		
		if (!IsLoggedToFacebook.Value)
		{
			var perms = new List<string>()
			{
				"public_profile",
				"email",
				"user_friends",
			};

			FB.LogInWithReadPermissions(perms, LoginCallback);
		}
	}

	/// <summary>
	/// Also runs from OnInitComplete when no one is logged in; only then does it skip the SDK
	/// logout and banner, while the local state is reset in every case.
	/// </summary>
	public void OnLogOut()
	{
		if (FB.IsLoggedIn)
		{
			FB.LogOut();
			UIm.MakeNotificationBannerObject(localization.Text("CODE.Facebook.LoggedOut.Text"));
		}
		PlayerDataFetched.Value = false;
		GiftsFetched.Value = false;
		OnLoggedInCalled = false;
		profile = null;
		friends = null;
		gifts = null;
		IsLoggedToFacebook.Value = false;
	}

	void LoginCallback(IResult result)
	{
		if (FB.IsLoggedIn)
		{
			IsLoggedToFacebook.Value = true;
			OnLoggedIn();
		}
		else
		{
			IsLoggedToFacebook.Value = false;
		}
	}
	
	/// <summary>
	/// On the first call, a change of Facebook user clears friend farmers from every plot and from
	/// the player and stops the pay day before the new ID is stored. Player data is requested at
	/// once, or on the first moment the connection becomes available. Later calls only refresh gift
	/// requests, and only once a profile is loaded.
	/// </summary>
	private void OnLoggedIn()
	{
		if (!OnLoggedInCalled)
		{
			
			if (game.Player.FBId.Value != Facebook.Unity.AccessToken.CurrentAccessToken.UserId)
			{
				if (game.Player.FriendFarmers.Count > 0)
				{
					foreach (var kvp in game.Plots)
					{
						var pm = kvp.Value.GetComponent<PlotManager>();
						pm.State.FriendFarmers.Clear();
					}
					game.Player.FriendFarmers.Clear();
					game.Player.PayDayTimer.Value = -1;
					game.UI.PayDayButton.SetActive(false);
				}
				game.Player.FBId.Value = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
			}
			if (game.InternetConnectionAvailable.Value)
			{
				RequestPlayersFBData();
			}
			else
			{
				game.InternetConnectionAvailable.Where((bool available) => available).Take(1).Subscribe((_) =>
				{
					RequestPlayersFBData();
				}).AddTo(root);
			}
			
			OnLoggedInCalled = true;
		}
		else if (profile != null)
		{
			GetAllRequests();
		}
		
		
	}

	private void RequestPlayersFBData()
	{
		// Skips when a request is already running or the profile is already loaded.
		if (!m_requestingPlayerData && profile == null)
		{
			m_requestingPlayerData = true;
			FB.API(meQueryString, HttpMethod.GET, APICallback);
		}
	}
	
	/// <summary>
	/// Saves the player with an invite tag before opening the SDK invite dialog.
	/// </summary>
	public void SendAppInvite()
	{
		FBAppInviteAttempt.Value = "FB_AppInvite";
		saveLoad.Save(game.Player, "fb_app_invite");
		
		FB.Mobile.AppInvite(
			new Uri("https://fb.me/YOUR_APP_LINK_ID"),
			new Uri("http://www.studio.example/app_invite_preview.png"),	    	
			HandleResult);
	}

	/// <summary>
	/// A null result returns early without notifying; otherwise FBAppInviteCallack receives the
	/// text for every case, and FBAppInviteSuccess receives it only for a non-empty successful
	/// result.
	/// </summary>
	protected void HandleResult(IResult result)
	{
		if (result == null)
		{
			LastResponse = "Null Response";
			return;
		}
		if(!string.IsNullOrEmpty(result.Error))
		{
			LastResponse = "Error Response:" + result.Error;
		}
		else if(result.Cancelled)
		{		       
			LastResponse = "Cancelled Response:" + result.RawResult;
		}
		else if(!string.IsNullOrEmpty(result.RawResult))
		{
			LastResponse = "Success Response:" + result.RawResult;
			
			FBAppInviteSuccess.Value = LastResponse;
		}
		else
		{
			LastResponse = "Empty Response\n";
		}
		
		FBAppInviteCallack.Value = LastResponse;
	}
	
	
	
	
	

	/// <summary>
	/// Returns null until /me has succeeded and again after logout.
	/// </summary>
	public List<object> GetFriendsPlayingGame()
	{
		return friends;
		
	}

	public List<object> GetGifts()
	{
		return gifts;
	}

	public void onAddFriendFarmerClicked(PlotManager pm)
	{
		// Needs both a connection and a loaded profile; otherwise only the failure banner is
		// shown.
		if (game.InternetConnectionAvailable.Value && profile != null)
		{
			saveLoad.Save(game.Player, "fb_add_friend");
		
			string message = localization.Text("CODE.Facebook.AddedFarmerForPlot.Text", localization.Text(pm.Data.NameKey()));
			string title = localization.Text("CODE.Facebook.SelectFarmersForPlot.Text", localization.Text(pm.Data.NameKey()));
		
			CallAppRequestAsFriendSelector(message, title, pm);
			FBAppInviteAttempt.Value = "FB_Request";
		}
		else
		{
			UIm.MakeNotificationBannerObject(localization.Text("Main.notification.friendFarmerAdded.Failed.Text"));
		}
	}
	
	/// <summary>
	/// On error the flag is cleared and the request is retried after 30 seconds, repeating for as
	/// long as errors continue. On success it stores the email if present, parses profile and
	/// friends, marks already known friend farmers as playing and collects unknown IDs.
	/// </summary>
	void APICallback(IResult result)
	{
		if (result.Error != null)
		{
			m_requestingPlayerData = false;
			Observable.Timer(System.TimeSpan.FromSeconds(30)).Take(1).Subscribe((_) => {
				RequestPlayersFBData();
			}).AddTo(root);
			
			return;
		}
		
		string email = result.ResultDictionary.GetValueOrDefault<string>("email", false);
		
		if (email != null)
		{
			game.Player.Email.Value = email;
		}
		
		profile = GraphUtil.DeserializeJSONProfile(result.RawResult);
		friends = GraphUtil.DeserializeJSONFriends(result.RawResult);
		
		List<string> newFriends = new List<string>();
		for (int i = 0; i < friends.Count; ++i)
		{
			Dictionary<string, object> item = (Dictionary<string, object>)friends[i];
			
			if (item.ContainsKey("id"))
			{
				string id = (string)item["id"];

				if (game.Player.FriendFarmers.ContainsKey(id))
				{
					var friend = game.Player.FriendFarmers[id];
					friend.Playing = true;
				}
				else
				{
					newFriends.Add(id);
				}
			}
		}
		if (newFriends.Count > 0)
		{
			// ObserveCountChanged(true) emits the current count at once, so the first ID loads
			// immediately, and each removal loads the next one. For example, with A, B and C, A
			// loads at count 3 and B at count 2; C loads at count 1, which is the only time
			// refreshGiftingUI is true, and its removal brings the count to 0, which fires
			// friendDataSynced.
			NewFriends =  new ReactiveCollection<string>(newFriends);
			
			NewFriends.ObserveCountChanged(true).Where(count => count > 0).Select((_) => NewFriends.Where(id => !String.IsNullOrEmpty(id)).FirstOrDefault())
				.Where(id => !String.IsNullOrEmpty(id))
				.Subscribe((id) => {
					LoadFriendFarmerAPI(id, null, NewFriends.Count == 1);
				}).AddTo(root);

			// IDs that are not in the queue, such as friends loaded for a plot selection, are
			// ignored here.
			OneNewFriendDataFetched.Where((id) => NewFriends.Contains(id)).Subscribe((id) => {
				NewFriends.Remove(id);
				if (NewFriends.Count == 0)
				{
					friendDataSynced.OnNext(true);
				}
			}).AddTo(root); 
		}
		else
		{
			friendDataSynced.OnNext(true);	
		}
		m_requestingPlayerData = false;
		
		
		string url = GraphUtil.DeserializePictureURL(result.ResultDictionary);
		// The profile picture download starts only after the friend queue has been set up.
		LoadPictureAPI(url);
	}
	
	/// <summary>
	/// A non-null plot sends the result to appRequestCallback; a null plot sends it to
	/// giftRequestCallback.
	/// </summary>
	public void CallAppRequestAsFriendSelector(string message, string title, PlotManager pm)
	{
		string tmpMessage = message;
		string tmpTitle = title;
		
		FB.AppRequest(
			message: tmpMessage,
			to: null,
			filters: null,
			excludeIds: !string.IsNullOrEmpty(FriendSelectorExcludeIds) ? FriendSelectorExcludeIds.Split(',') : null,
			maxRecipients: 0, //if 0 -> no max
			data: null,
			title: tmpTitle,
			callback:(result) => {
				if (pm != null)
				{
					appRequestCallback(result, pm);
				}
				else
				{
					giftRequestCallback(result);
				}
			});
	}

	/// <summary>
	/// Sets both fetched flags before looking at the result, then records text for the first
	/// matching case in this order: error, raw result, texture, empty.
	/// </summary>
	protected void Callback(IResult result)
	{
		GiftsFetched.Value = true;
		PlayerDataFetched.Value = true;
		
		lastResponseTexture = null;
		if (!string.IsNullOrEmpty(result.Error))
		{
			lastResponse = "Error Response:\n" + result.Error;
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			lastResponse = "Success Response:\n" + result.RawResult;
		}
		else if (result.ResultDictionary.ContainsKey("Texture"))
		{
			lastResponseTexture = result.ResultDictionary["Texture"] as Texture2D;
			lastResponse = "Success Response: texture\n";
		}
		else
		{
			lastResponse = "Empty Response\n";
		}
	}

	/// <summary>
	/// Ignores null or cancelled results and results without a request. Unknown IDs are loaded for
	/// the plot, and only the last one refreshes the gifting UI. Known IDs are added directly if
	/// the plot is below its limit. friendCount ends equal to the number of selected IDs, and the
	/// banner reports that number.
	/// </summary>
	void appRequestCallback(IResult result, PlotManager pm)
	{
		if (result != null)
		{
			if (!result.ResultDictionary.ContainsKey("cancelled"))
			{
				if (result.ResultDictionary.ContainsKey("request"))
				{
					int friendCount = 0;
					List<string> friendIDs = GetFriendIDs(result);
					
					for (; friendCount < friendIDs.Count; ++friendCount)
					{
						string ID = friendIDs[friendCount];
						
						if (!game.Player.FriendFarmers.ContainsKey(ID))
						{
							LoadFriendFarmerAPI(ID, pm, (friendCount == friendIDs.Count-1));
							
						}
						else
						{
							if (pm != null && pm.State.FriendFarmers.Count < game.settings.MaxFriendFarmersPerPlot)
							{
								game.CheckForPayDayStart();
								pm.State.FriendFarmers.Add(ID);
							}
						}
					}
					
					
					if (friendCount > 0)
					{
						string message = localization.Text("Main.notification.friendFarmerAdded.Text", friendCount, localization.Text(pm.Data.NameKey()));
						game.UI.MakeNotificationBannerObject(message);
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Splits the "to" value on commas, so "1,2" gives ["1","2"]; when the key is missing, the list
	/// is empty.
	/// </summary>
	private List<string> GetFriendIDs(IResult result)
	{
		var friendIDs = new List<string>();
		if (result.ResultDictionary.ContainsKey("to"))
		{
			friendIDs = result.ResultDictionary["to"].ToString().Split(',').ToList();
		}
		return friendIDs;
	}

	/// <summary>
	/// On error the ID is still reported as done. On success the friend starts as not playing with
	/// an empty name until first_name is read, and its picture is then downloaded.
	/// </summary>
	void LoadFriendFarmerAPI(string id, PlotManager pm, bool refreshGiftingUI = false)
	{
		string query = "/" + id + "?fields=id,first_name,picture.width(120).height(120)";
		FB.API(query, HttpMethod.GET, (result) =>  {
			
			if (result.Error != null)
			{				
				// The ID is reported as done all the same, so the next pending friend loads.
				OneNewFriendDataFetched.SetValueAndForceNotify(id);
				return;
			}

			var friend = new FriendFarmer(id, string.Empty, false);

			object nameObj;
			if (result.ResultDictionary.TryGetValue ("first_name", out nameObj)) {
				friend.Name = (string)nameObj;
			}

			string url = GraphUtil.DeserializePictureURL(result.ResultDictionary);
			LoadFriendFarmerPictureAPI(url, friend, pm, refreshGiftingUI);
		});
	}

	void LoadFriendFarmerPictureAPI(string url, FriendFarmer f, PlotManager pm, bool refreshGiftingUI)
	{
		
		// A failed download passes a null texture, which the callback treats as failure.
		ObservableWWW.GetWWW(url).Subscribe(
			x => 
				FriendPictureCallback(url, f, x.texture, pm, refreshGiftingUI),
			ex => 
				FriendPictureCallback(url, f, null, pm, refreshGiftingUI)
		).AddTo(root);
	}

	/// <summary>
	/// Marks the friend as playing when its ID appears in the friends list from /me, hands it to
	/// the game for the plot and reports the ID as done.
	/// </summary>
	void FriendPictureCallback(string url, FriendFarmer f, Texture texture, PlotManager pm, bool refreshGiftingUI = false)
	{
		// A failed download leaves the friend out, and the ID is reported as done so the next
		// pending friend loads.
		if (texture == null)
		{
			OneNewFriendDataFetched.SetValueAndForceNotify(f.Id);
			return;
		}
		
		f.ProfilePicture = texture as Texture2D;
		
		foreach (object obj in friends)
		{
			Dictionary<string, object> item = (Dictionary<string, object>)obj;
			if (item.ContainsKey ("id"))
			{
				if ((string)item["id"] == f.Id)
				{
					f.Playing = true;
				}
			}
		}
			
		game.AddFriendFarmer(f, pm, refreshGiftingUI);
		
		OneNewFriendDataFetched.SetValueAndForceNotify(f.Id);
	}

	/// <summary>
	/// The callback runs once on every path: after a query error, after a failed download, or after
	/// the picture has been saved.
	/// </summary>
	public void LoadFriendPictureFromFBIDToFileAPI(string id, Action callback)
	{
		string query = "/" + id + "?fields=id,first_name,picture.width(120).height(120)";
		FB.API(query, HttpMethod.GET, (result) =>  {
			
			if (result.Error != null)
			{				
				callback();
				return;
			}
			
			string url = GraphUtil.DeserializePictureURL(result.ResultDictionary);
			LoadFriendPictureFromFBIDTOFile(id, url, callback);
			
		});
	}

	void LoadFriendPictureFromFBIDTOFile(string id, string imgurl, Action callback)
	{
		
		ObservableWWW.GetWWW(imgurl).Subscribe(
			x => {
					game.SaveFriendPictureToFile(x.texture, id);
					callback();
			},
			ex => callback()
		).AddTo(root);
	}
	
	/// <summary>
	/// Builds a sprite covering the whole texture with a centred pivot.
	/// </summary>
	void ProfilePictureCallback(string url, Texture texture)
	{
		// A failed download leaves the picture out; the gifts are fetched all the same.
		if (texture == null)
		{
			GetAllRequests();
			return;
		}
		
		ProfilePic = Sprite.Create(texture as Texture2D, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		UIm.MakeNotificationBannerObject(localization.Text("CODE.Facebook.LoggedIn.Text", ProfilePic));
		m_debugMenu.ProfilePic.sprite = ProfilePic;
		
		GetAllRequests();
	}
	
	void LoadPictureAPI(string url)
	{
		
		ObservableWWW.GetWWW(url).Subscribe(
			x => 
				ProfilePictureCallback(url, x.texture),
			ex => 
				ProfilePictureCallback(url, null)
		).AddTo(root);
	}

	/// <summary>
	/// Friend-selector results sent without a plot end here and have no effect.
	/// </summary>
	void giftRequestCallback(IResult result)
	{
	}

	/// <summary>
	/// Pre-selects the given IDs and tags the request with "surprisegift", the value
	/// GetAllRequestsCallback later filters on.
	/// </summary>
	void GiftWithDirectRequestAPI(string to, string giftID, string message = "Surprise Gift", string title = "Surprise Gift!", FacebookDelegate<IAppRequestResult> callback = null)
	{
		// An empty recipient list sends nothing, and the callback is told so with no result.
		if (to == string.Empty)
		{
			if (callback != null)
			{
				callback(null);
			}
			return;
		}
		
		FB.AppRequest(
			message: message,
			actionType: OGActionType.SEND, 			
			objectId: giftID,
			to: to.Split(','), //ids to pre-select
			data: "surprisegift", 
			title: title,
			callback: (result) => {
					if (callback != null)
					{
						callback(result);
					}
			});	
	}
	
	/// <summary>
	/// True only for a non-null result with no error, not cancelled and a non-empty raw result.
	/// </summary>
	bool GiftRequestCallback(IAppRequestResult result)
	{		
		if (result == null || (result != null && !string.IsNullOrEmpty(result.Error)) || (result != null && result.Cancelled))
		{
			return false;
		}
		if (!string.IsNullOrEmpty(result.RawResult))
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Splits the IDs into chunks of 49 using index/49, so 100 IDs give chunks of 49, 49 and 2,
	/// which means three requests. Zip pairs the first chunk with StartWith(true), and each later
	/// chunk waits for the previous callback's queries.OnNext. After the last callback, the
	/// successful IDs are published and then whether any chunk succeeded.
	/// </summary>
	public void GiftWithDirectRequest(string to, string message = "Surprise Gift", string title = "Surprise Gift!")
	{
		string giftObjectID = "YOUR_GIFT_OBJECT_ID";
		
		var IDs = to.Split(",".ToCharArray()).Select((value, index) => new { Value = value, Index = index });
		var chunks = IDs.GroupBy(i => i.Index / 49);
		var array = chunks.Select(i => String.Join(",", i.Select(p => p.Value).ToArray()));
		
		int counter = array.ToList().Count;

		bool success = false;
		string successIDs = string.Empty;

		var observable = array.ToObservable();
		Subject<bool> queries = new Subject<bool>();

		observable.Zip(queries.StartWith(true), (ids, b) => ids)
			.Subscribe((ids => {
			GiftWithDirectRequestAPI(ids, giftObjectID, message, title, res =>
			{
				var r = GiftRequestCallback(res);
				// Once any chunk succeeds, success stays true.
				success = success ? true : r;
				if (r)
				{
					successIDs += ids + ",";
				}
					
				counter = counter - 1;
				queries.OnNext(true);	
				if (counter == 0) 
				{
					GiftsSentIDs.SetValueAndForceNotify(successIDs);
					GiftsSent.SetValueAndForceNotify(success);
				}
			});
		})).AddTo(root);
		
		
	}



	/// <summary>
	/// Replaces the shared gifts list and queries the player's app requests, passing the current
	/// access token in the query string.
	/// </summary>
	public void GetAllRequests()
	{
		GiftsFetched.Value = false;
		if (gifts != null)
		{
			gifts.Clear();
		}
		gifts = new List<object>();
		string query = "/me/apprequests?access_token="+Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		FB.API(query, HttpMethod.GET, GetAllRequestsCallback);
	}
	
	void GetAllRequestsCallback(IResult result)
	{
		
		// Keeps only requests whose data field is "surprisegift"; each entry in "data" is cast to
		// a dictionary.
		if (!string.IsNullOrEmpty(result.RawResult))
		{
			var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
			List<object> datasFound;
			if (Utilities.TryGetValue(dict, "data", out datasFound))
			{
				foreach (Dictionary<string, object> data in datasFound)
				{
					object typeObj;
					if (data.TryGetValue("data", out typeObj))
					{
						string type = (string) typeObj;
						if (type == "surprisegift")
						{
							gifts.Add(data);
						}
					}
				}
			}
		}		
		
		// The flags are set on the next frame even when the result was empty or unparsable.
		Observable.NextFrame().Subscribe(_ => {
			GiftsFetched.Value = true; //Set GiftsFetched true at NextFrame
			PlayerDataFetched.Value = true; //Set PlayerDataFetched TRUE in order to get friendData from FB!
		}).AddTo(root);
	}

	/// <summary>
	/// Deletes the requests in order, one after another, reading index 0 first, so the list is
	/// expected to hold at least one ID.
	/// </summary>
	public void ConsumeGifts(List<string> requestObjectIDs)
	{
		ConsumeGift(requestObjectIDs, 0);
	}
	
	void ConsumeGift(List<string> requestObjectIDs, int index)
	{
		string query = "/" + requestObjectIDs[index] + "?access_token="+Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		
		FB.API(query, HttpMethod.DELETE, (result) => {
				// Any failure stops the chain and publishes false; true is published only after
				// the last deletion succeeds.
				if (result == null || (result != null && !string.IsNullOrEmpty(result.Error)))
				{
					GiftsConsumed.SetValueAndForceNotify(false);
				}
				else if (!string.IsNullOrEmpty(result.RawResult) && ((bool)result.ResultDictionary["success"] == true))
				{
					index++;
					if (index < requestObjectIDs.Count)
					{
						ConsumeGift(requestObjectIDs, index);
					}
					else
					{
						GiftsConsumed.SetValueAndForceNotify(true);	
					}
				}
				else
				{
					GiftsConsumed.SetValueAndForceNotify(false);
				}
			});
	}
	
	/// <summary>
	/// Picture files are named after the friend ID with a .png extension, and only friends without
	/// such a file are downloaded.
	/// </summary>
	void syncFriendImages(PlayerData player) {
		var observable = player.FriendFarmers.Values.ToObservable();
		Subject<bool> queries = new Subject<bool>();

		// Friends are visited one at a time. Each step waits for queries, which fires after a
		// picture is saved or fails to load, or at once when the file already exists.
		observable.
			Zip(queries.StartWith(true), (friend, flag) => friend).
				Subscribe((friend => {
				if (!saveLoad.FileExists(friend.Id + ".png")) {
					LoadFriendPictureFromFBIDToFileAPI(friend.Id, () =>
					{
						queries.OnNext(true);
					});
				} else {
					queries.OnNext(false);
				}
			})).AddTo(root);
	}
}
