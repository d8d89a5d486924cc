/*
 * Holds one friend farmer's id, name, play status, profile picture, gift timestamp and booster,
 * and builds a dictionary of such farmers from a JSON object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using UniRx;

public class FriendFarmer {
	//a class to store all the data required to manage a friend farmer 
	public FriendFarmer(string id = "", string name = "", bool playing = false){
		Id = id;
		Name = name;
		Playing = playing;
		// Every farmer starts with the same profit booster of 0.02 in cash currency, and JSON
		// parsing leaves it unchanged.
		Booster = new Booster(BoosterType.profit, 0.02f, BoosterCurrency.currencyCash);
		GiftTimeStamp = 0;
	}
	public string Id { get; set; }
	public bool Playing { get; set; }
	public string Name { get; set; }

	public Texture2D ProfilePicture { get; set; }
	public long GiftTimeStamp {get; set;}
	public Booster Booster;

	/// <summary>
	/// Each JSON key maps to the farmer parsed from its value, so the key, not the Id field inside
	/// it, becomes the dictionary key.
	/// </summary>
	public static Dictionary<string, FriendFarmer> JSONToFriendFarmers(JSONObject obj){
		var friends = new Dictionary<string, FriendFarmer>();
		var keys = obj.keys;
		foreach (var key in keys) {
			var value = obj[key];
			var newFriend = JSONToFriendFarmer(value);
			friends.Add(key,newFriend);
		}

		return friends;
	}

	private static FriendFarmer JSONToFriendFarmer(JSONObject friend){
		var farmer = new FriendFarmer(string.Empty, string.Empty, false); 

		// Each lambda supplies the fallback used when the field can't be read, so a partial entry
		// still yields a farmer.
		farmer.Id = JSONExtracting.asString(friend, "Id", () => string.Empty);
		farmer.Name = JSONExtracting.asString(friend, "Name", () => string.Empty);
		farmer.Playing = JSONExtracting.asBool(friend, "Playing", () => false);
		farmer.GiftTimeStamp = JSONExtracting.asLong(friend, "GiftTimeStamp", () => 0);

		return farmer;
	}

}
