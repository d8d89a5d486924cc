/*
 * Drives one upgrade shop entry. Init fills the texts, the image and the currency visuals from an
 * UpgradeItem, and keeps the button interactable only while the item is available and the matching
 * balance covers its price. buy sends cash items straight to the game service. Seed items are
 * bought directly only when the player holds more than twice the price; otherwise the confirmation
 * popup found in Awake is opened. Awake has to run before buy, and Init before anything that reads
 * item.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Big;
using UniRx;
using Zenject;


public class CashUpgradeItemMgr : MonoBehaviour
{
    [Inject]
    protected GameService game;

    [Inject]
    private BoosterTexts boosterTexts;

    [Inject]
    private GameInstantiator instantiator;

    public UpgradeItem item;
    public Text UpgradePrice;
    public Text UpgradeValue;
    public Text UpgradeTitle;
    public GameObject coinIcon;
    public GameObject seedIcon;
    public GameObject coinBackgroundImages;
    public GameObject seedBackgroundImages;

    public GameObject ImageParent;

    public IObservable<bool> ItemBuyable;

    DangerousSeedsPopupMgr m_dangerousSeedsPopupMgr;

    void Awake()
    {
        // Depends on this exact hierarchy path existing in the HUD when the item is awakened; the
        // popup itself may be closed (inactive), so it is looked up below the active panel.
        m_dangerousSeedsPopupMgr = GameObject.Find("HUD/SafeAreaPanel").transform.Find("menus/seedPurchaseConfirmation").GetComponent<DangerousSeedsPopupMgr>();
    }

    public void Init(UpgradeItem item)
    {
        this.item = item;
        UpgradeTitle.text = boosterTexts.getTitle(item);
        UpgradeValue.text = boosterTexts.getText(item);
        UpgradePrice.text = BigString.ToString(item.price, 2);

        // The image prefab is named from the booster type, for example
        // "UpgradeItems/upgradeImgProfitX".
        GameObject prefab = instantiator.Instantiate("UpgradeItems/upgradeImg" + upgradeBgName());
        prefab.transform.SetParent(ImageParent.transform, false);

        // Only the seeds case switches the visuals; cash items keep whatever the prefab starts
        // with.
        if (item.booster.Currency == BoosterCurrency.currencySeeds)
        {
            coinIcon.SetActive(false);
            seedIcon.SetActive(true);

            coinBackgroundImages.SetActive(false);
            seedBackgroundImages.SetActive(true);
        }

        Button buttonToSubscribe = GetComponent<Button>();
        // The leading false disables the button at once. Availability emits a single true, from
        // Return or Take(1), after which the money stream is followed and compared with the price.
        // DistinctUntilChanged passes on only real changes. For a plot that cannot be found, the
        // button stays disabled.
        ItemBuyable = Observable.Concat(
            Observable.Return(false),
            itemAvailable()
            .SelectMany(moneyObservable())
            .Select(money => money >= item.price)
            .DistinctUntilChanged()
        );
        ItemBuyable.SubscribeToInteractable(buttonToSubscribe).AddTo(this);
    }

    string upgradeBgName()
    {
        if (item.isGlobal())
        {
            return globalBgName();
        }
        else
        {
            return plotBgName();
        }
    }

    /// <summary>
    /// Any global type not listed uses the AllProfits image.
    /// </summary>
    string globalBgName()
    {
        switch (item.booster.BoosterType)
        {
            case BoosterType.profit: return "AllProfits";
            case BoosterType.cutTime: return "AllTimes";
            case BoosterType.seedBoost: return "SeedBoost";
            default: return "AllProfits";
        }
    }

    /// <summary>
    /// Any plot type not listed uses the ProfitX image.
    /// </summary>
    string plotBgName()
    {
        switch (item.booster.BoosterType)
        {
            case BoosterType.profit: return "ProfitX";
            case BoosterType.addToStack: return "AddToStack";
            case BoosterType.cutTime: return "CutTime";
            case BoosterType.cutPrice: return "CutPrice";
            case BoosterType.seedBoost: return "SeedBoost";
            case BoosterType.unlockFarmer: return "UnlockFarmer";
            default: return "ProfitX";
        }
    }

    protected IObservable<BigDouble> moneyObservable()
    {
        // Any currency other than cash is checked against PrestigePoints.
        return item.booster.Currency == BoosterCurrency.currencyCash ? game.Player.Money : game.Player.PrestigePoints;
    }

    /// <summary>
    /// Returns null when no plot is registered under the item's plot name; buy passes that null on
    /// as it is.
    /// </summary>
    protected PlotManager plotManager()
    {
        GameObject maybePlot;
        if (game.Plots.TryGetValue(item.PlotName(), out maybePlot))
        {
            return maybePlot.GetComponent<PlotManager>();
        }
        else
        {
            return null;
        }
    }

    protected IObservable<bool> itemAvailable()
    {
        // Observable.Never is only needed in cases when item for a plot cannot be found.
        // This test setup is the only case when it happens (e.g. there's no plot scenes loaded into Zenject).
        if (item.isGlobal())
            return Observable.Return(true);

        PlotManager plotMgr = plotManager();
        if (plotMgr != null)
        {
            // Emits once, the first time Locked is false, then completes.
            return plotMgr.State.Locked
                .Where(l => !l)
                .Take(1);
        }
        else
        {
            return Observable.Never<bool>();
        }
    }

    public void buy()
    {
        if (item.booster.Currency == BoosterCurrency.currencyCash)
        {
            game.BuyCashUpgrade(item, plotManager());
        }
        else
        {
            // The check is strict: at a price of 100, 201 seeds buys directly, while 200 opens the
            // confirmation popup.
            if(game.Player.PrestigePoints.Value > (item.price * 2))
            {
                game.BuySeedUpgrade(item, plotManager());
            }
            else
            {
                m_dangerousSeedsPopupMgr.setItemToBePurchased(item);
                game.UI.OpenDangerousSeedsPopup();
            }
        }
    }
}
