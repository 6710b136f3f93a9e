using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Unity IAP: registers the configured products with the store, buys and restores them, and
/// reports each purchase by product id: OnAIPHandleResult when paid, OnAIPHandlePurchase when not.
/// </summary>
[Serializable]
public class IAPManager : IStoreListener
{
    public event Action<string> OnAIPHandlePurchase;
    public event Action<string> OnAIPHandleResult;

    public IStoreController Controller { get; private set; }
    public IAPConfig IAPProductsConfig => productsConfig;

    [SerializeField] private IAPConfig productsConfig;
    private IExtensionProvider extensions;

    public void Init()
    {
        // IAPController makes a bare manager when the scene gave none; it reads the shipped config.
        if (productsConfig == null) productsConfig = Resources.Load<IAPConfig>("IAPConfig");

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (IAPConfig.Product product in productsConfig.Products)
        {
            builder.AddProduct(product.productID, product.productType);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyProduct(string productID)
    {
        Product product = Controller?.products.WithID(productID);
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("Product not available: " + productID);
            OnAIPHandlePurchase?.Invoke(productID);
            return;
        }
        Controller.InitiatePurchase(product);
    }

    /// <summary>
    /// The App Store restores on request; Google Play restores by itself when the store starts.
    /// </summary>
    public void RestorePurchases()
    {
        if (extensions == null) return;
        extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => Debug.Log("Restore purchases: " + result));
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Controller = controller;
        this.extensions = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP initialisation failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        OnAIPHandleResult?.Invoke(args.purchasedProduct.definition.id);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("Purchase failed: " + product.definition.id + ", " + failureReason);
        OnAIPHandlePurchase?.Invoke(product.definition.id);
    }
}
