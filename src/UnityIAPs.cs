using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// The store listener. It starts the store with every product of the catalogue and reports to
/// the IAPService it was made by, or to the one given later to ReportTo (IAPService keeps this
/// instance across scenes).
/// </summary>
public class UnityIAPs : IStoreListener
{
    private IAPService service;
    private readonly Dictionary<string, IAPItem> items;
    private IExtensionProvider extensions;

    public bool DataFetched;
    public IStoreController StoreController;

    public UnityIAPs(IAPService service, Dictionary<string, IAPItem> items)
    {
        this.service = service;
        this.items = items;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (IAPItem item in items.Values)
        {
            builder.AddProduct(item.ProductID, item.IAPType == IAPType.consumable ? ProductType.Consumable : ProductType.NonConsumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void ReportTo(IAPService service)
    {
        this.service = service;
    }

    public void RestorePurchases()
    {
        extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => Debuggable.debug(this, "Restore finished: " + result));
    }

    /// <summary>
    /// The store's titles, prices and descriptions go into the items.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        StoreController = controller;
        this.extensions = extensions;
        foreach (Product product in controller.products.all)
        {
            IAPItem item;
            if (items.TryGetValue(product.definition.id, out item))
            {
                item.Metadata = product.metadata;
            }
        }
        DataFetched = true;
        service.ProductDataFetched.Value = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debuggable.debug(this, "Store not initialized: " + error);
    }

    /// <summary>
    /// A paid purchase completes; it is validated when the store gave its receipt.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        service.PurchaseInProgress.Value = false;
        IAPItem item;
        if (items.TryGetValue(e.purchasedProduct.definition.id, out item))
        {
            var state = new IAPTransactionState(item);
            service.IAPCompleted.Value = state;
            if (e.purchasedProduct.hasReceipt)
            {
                service.IAPValidated.Value = state;
            }
        }
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        service.PurchaseInProgress.Value = false;
        IAPItem item;
        if (product == null || !items.TryGetValue(product.definition.id, out item))
        {
            item = service.CurrentlyActiveIAP;
        }
        string status = reason == PurchaseFailureReason.UserCancelled ? "Cancelled" : "Failed";
        service.IAPNotCompleted.Value = new IAPNotCompleted(item, status, reason.ToString());
    }
}
