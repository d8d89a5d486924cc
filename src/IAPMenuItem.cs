using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// One store product row (the IAP panel's banners and the contextual gem offer).
/// </summary>
public class IAPMenuItem : MonoBehaviour
{
    [Inject]
    private IAPService IAPs;

    public Text Title; // the store's title, else the table's name
    public Text Amount; // how much of the main reward the product gives
    public Text Price; // the store's price, once fetched
    public string Placement = "shop"; // where the purchase is reported to come from

    private IAPItem m_item;

    public void SetupIAP(IAPItem itm)
    {
        m_item = itm;
        Amount.text = itm.Reward.Amount.ToString();
        IAPs.ProductDataFetched.Subscribe(_ => showStoreTexts()).AddTo(this);
    }

    /// <summary>
    /// Called from the button in this item.
    /// </summary>
    public void Buy()
    {
        IAPs.BuyIAP(m_item, Placement);
    }

    private void showStoreTexts()
    {
        Dictionary<string, string> store = m_item.asDictionary();
        Title.text = store.ContainsKey("Title") ? store["Title"] : m_item.Name;
        if (store.ContainsKey("Price"))
        {
            Price.text = store["Price"];
        }
    }
}
