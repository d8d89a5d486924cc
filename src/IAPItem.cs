using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// One product of the iap table, with what the store says of it once product data is fetched
/// (UnityIAPs fills Metadata).
/// </summary>
public class IAPItem
{
    public string ProductID;
    public IAPType IAPType;
    public string Name;
    public Reward Reward;
    public IEnumerable<Reward> ExtraRewards;
    public bool Sharable;
    public ProductMetadata Metadata;

    public IAPItem(string id, IAPType type, string name, Reward reward, List<Reward> consumable, bool sharable)
    {
        ProductID = id;
        IAPType = type;
        Name = name;
        Reward = reward;
        ExtraRewards = consumable;
        Sharable = sharable;
    }

    /// <summary>
    /// On sale when the store's description of the product says so.
    /// </summary>
    public bool OnSale
    {
        get { return Metadata != null && Metadata.localizedDescription.IndexOf("sale", StringComparison.OrdinalIgnoreCase) >= 0; }
    }

    /// <summary>
    /// "consumable" or "durable"; anything else throws.
    /// </summary>
    public static IAPType toIAPType(string type)
    {
        return (IAPType)Enum.Parse(typeof(IAPType), type);
    }

    /// <summary>
    /// Title and Price are there only once the store has given them.
    /// </summary>
    public Dictionary<string, string> asDictionary()
    {
        var d = new Dictionary<string, string>
        {
            { "ProductID", ProductID },
            { "IAPType", IAPType.ToString() },
            { "Reward", Reward.Type + "X" + Reward.Amount }
        };
        if (!string.IsNullOrEmpty(Reward.PlotName))
        {
            d.Add("PlotName", Reward.PlotName);
        }
        if (Metadata != null && Metadata.localizedTitle != string.Empty)
        {
            d.Add("Title", Metadata.localizedTitle);
        }
        if (Metadata != null && Metadata.localizedPriceString != string.Empty)
        {
            d.Add("Price", Metadata.localizedPriceString);
        }
        return d;
    }
}
