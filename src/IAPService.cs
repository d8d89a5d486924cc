/*
 * Loads the purchasable product list from the iap TSV resource and drives store purchases,
 * reporting each stage through reactive properties. The store wrapper is kept in a static field,
 * so it is created once, after the internet first becomes available, and any later service
 * instance reattaches to it in Init rather than reparsing. BuyIAP announces the attempt, then
 * either hands the product ID to the store or reports the failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Timers;
using UniRx;
using Zenject;
using UnityEngine;

public class IAPService
{
    [Inject]
    private GameService game;

    [Inject(Id = "Root")]
    private GameObject root;

    public static Dictionary<String, IAPItem> Items = new Dictionary<String, IAPItem>();
    public IAPItem CurrentlyActiveIAP;
    private static UnityIAPs Instance;

    /// <summary>
    /// These start from a stream that never emits, so subscribers get nothing until a value is set.
    /// </summary>
    public ReactiveProperty<IAPStarted> IAPStarted = Observable.Never<IAPStarted>().ToReactiveProperty();
    public ReactiveProperty<IAPNotCompleted> IAPNotCompleted = Observable.Never<IAPNotCompleted>().ToReactiveProperty();
    public ReactiveProperty<IAPTransactionState> IAPCompleted = Observable.Never<IAPTransactionState>().ToReactiveProperty();
    public ReactiveProperty<IAPTransactionState> IAPValidated = Observable.Never<IAPTransactionState>().ToReactiveProperty();
    public ReactiveProperty<bool> ProductDataFetched = new ReactiveProperty<bool>();

    public ReactiveProperty<bool> PurchaseInProgress = Observable.Never<bool>().ToReactiveProperty();

    public static Dictionary<String, IAPItem> parseIAPs()
    {
        // Skips the header row. Columns are ID, type, name, reward, up to four extra rewards with
        // a noneX1 fallback, and a sharable flag with a false fallback.
        IEnumerable<String[]> lines = TSVParser.parser.parseResource("iap").Skip(1);

        List<IAPItem> items = lines.Select(line =>
        {
            String ID = line[0];
            IAPType type = IAPItem.toIAPType(line[1]);
            String name = line[2];
            Reward reward = Reward.parseReward(line[3]);
            List<Reward> consumable = new List<Reward>(new Reward[]
                            {
                    Reward.parseReward(TSVExtracting.asString(line, 4, _ => "noneX1")),
                    Reward.parseReward(TSVExtracting.asString(line, 5, _ => "noneX1")),
                    Reward.parseReward(TSVExtracting.asString(line, 6, _ => "noneX1")),
                    Reward.parseReward(TSVExtracting.asString(line, 7, _ => "noneX1"))
                            }
            );
            bool sharable = TSVExtracting.asBool(line, 8, _ => false);
            return new IAPItem(ID, type, name, reward, consumable, sharable);
        }
        ).ToList();

        // A product ID repeated in the sheet makes ToDictionary throw.
        return items.ToDictionary(t => t.ProductID, t => t);
    }

    [Inject]
    public void Init()
    {
        if (Instance != null)
        {
            Instance.ReportTo(this);
            ProductDataFetched.Value = Instance.DataFetched;
        }
        else
        {
            Debuggable.debug(this, "Initialising IAPService.");
            Items = parseIAPs();

            // Take(1) runs store setup on the first true value; AddTo(root) ties the subscription
            // to the root object because this class is not a MonoBehaviour.
            game.InternetConnectionAvailable.Where(avail => avail).Take(1).Subscribe(_=> {
                InitIAPs();
            }).AddTo(root);
        }

    }

    private void InitIAPs()
    {
        Debuggable.debug(this, "IAPService: Preparing to fetch store data.");
        Instance = new UnityIAPs(this, Items);
    }

    public void BuyIAP(IAPItem item, string placement)
    {
        Debuggable.debug(this, "BuyIAP: " + item.ProductID + " placement " + placement);
        IAPStarted.Value = new IAPStarted(item, placement);

        if (Instance != null && Instance.StoreController != null)
        {
            CurrentlyActiveIAP = (IAPItem)item;
            // Forced notify, so a second purchase still signals true even if the value already was
            // true.
            PurchaseInProgress.SetValueAndForceNotify(true);
            Instance.StoreController.InitiatePurchase(item.ProductID);
        }
        else
        {
            // Reports failure instead of throwing when the store is not ready yet.
            IAPNotCompleted.Value = new IAPNotCompleted(item, "Failed", "UnityIAPs not initialized.");
        }
    }

    public void RestorePurchases()
    {
        if (Instance != null && Instance.StoreController != null)
        {
            Instance.RestorePurchases();
        }
    }
}
