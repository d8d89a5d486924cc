using System;
using System.Collections.Generic;

/// <summary>
/// Stores data for gem shop item paramters
/// </summary>
public class GemItem {
	/// <summary>
	/// Convert properties to a dictionary so that it can be used with analytics
	/// </summary>
	/// <returns>Dictionary object with the properties</returns>
	public Dictionary<string, string> asDictionary() {
		// Add throws on a duplicate key, so each key here must be added only once.
		var dict = new Dictionary<string, string>();
		dict.Add("ProductID", ProductID);
        dict.Add("Price", Price.ToString());
        dict.Add("Title", Title);
        dict.Add("RewardText", RewardText);
        dict.Add("RewardType", rewardType.ToString());
		dict.Add("AddWorldObjectType", worldObject.ToString());
        dict.Add("thankYouLocKey", thankYouLocKey);
		return dict;
	}

	/// <summary>
	/// Fields are public and set only by the constructor. The shop looks items up by ProductID, and
	/// the golden-item list uses worldObject names.
	/// </summary>
	public string ProductID;
	public int Price;
	public string Title;
	/// <summary>
	/// RewardText is a localization key. GemMenuItem compares it against fixed keys to pick format
	/// arguments.
	/// </summary>
	public string RewardText;
	public GemShopManager.GemRewardType rewardType;
	public GemShopManager.ObType worldObject;
	public string thankYouLocKey;
	
	/// <param name="id">Identifier of the item</param>
	/// <param name="price">Price in gems</param>
	/// <param name="title">Text on box</param>
	/// <param name="rewardText">Text describing the reward</param>
	/// <param name="rewardType">What to do when this purchase goes through</param>
	/// <param name="worldObject">Reward object</param>
	/// <param name="thankYouLocKey">Localization key of the thank you message</param>
	public GemItem(string id,
                   int price,
                   string title,
                   string rewardText,
                   GemShopManager.GemRewardType rewardType,
                   GemShopManager.ObType worldObject,
                   string thankYouLocKey) {
        ProductID = id;
		Price = price;
		Title = title;
		RewardText = rewardText;
		this.rewardType = rewardType;
		this.worldObject = worldObject;
		this.thankYouLocKey = thankYouLocKey;
    }
}
