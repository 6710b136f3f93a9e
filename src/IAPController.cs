/*
 * Credits coins for completed purchases made through an IAPManager. Awake ensures a manager
 * exists, initializes it and subscribes a failure logger. Each BuyProduct attaches a result
 * handler that detaches itself, reads the product's payoutCoins, adds them through EconomyManager
 * and raises OnCoinsUpdate with the new total.
 */
using UnityEngine;

public class IAPController : MonoBehaviour
{
    public delegate void CoinsUpdateHandler(int coins);
    public event CoinsUpdateHandler OnCoinsUpdate;

    public IAPManager IAPManager => m_IAPManager;
    public UnityEngine.Purchasing.IStoreController Controller => m_IAPManager.Controller;

    [SerializeField] private IAPManager m_IAPManager;
    [SerializeField] private EconomyManager economyManager;

    #region Publice Methods
    private void Awake()
    {

        // With no manager assigned in the inspector, one is constructed directly.
        if (m_IAPManager == null)
        {
            Debug.Log(">>>>>>>> IAP is NULL <<<<<<");
            m_IAPManager = new IAPManager();
            Debug.Log("IAP is :" + m_IAPManager);
        }
        Init();
    }

    public void Init()
    {
        m_IAPManager.Init();
        m_IAPManager.OnAIPHandlePurchase += IAPPurchaseFailHandler;
    }

    public void BuyProduct(string productID)
    {
        // Removing before adding keeps at most one IAPHandler subscribed across repeated calls.
        m_IAPManager.OnAIPHandleResult -= IAPHandler;
        m_IAPManager.OnAIPHandleResult += IAPHandler;
        m_IAPManager.BuyProduct(productID);
    }

    public void RestorePurchases() => m_IAPManager.RestorePurchases();

    public void OnBuyCoins(int coinsCount)
    {
        economyManager.AddCoins(coinsCount);
        if (OnCoinsUpdate != null)
        {
            OnCoinsUpdate(economyManager.GetCoinsAmount());
        }
    }

    #endregion
    #region Private Methods

    private void IAPPurchaseFailHandler(string productID)
    => Debug.Log("Purchase was canceled, ID : " + productID);

    private void IAPHandler(string productID)
    {
        // Detaching means each credited result needs its own BuyProduct subscription.
        m_IAPManager.OnAIPHandleResult -= IAPHandler;

        var payoutConfig = m_IAPManager.IAPProductsConfig.GetProductById(productID);
        OnBuyCoins(payoutConfig.payoutCoins);
    }

    private void OnDisable()
    => m_IAPManager.OnAIPHandlePurchase -= IAPPurchaseFailHandler;

    #endregion

}
