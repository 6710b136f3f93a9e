/*
 * Asset holding in-app product definitions, where lookups search only the Android array exposed by
 * Products.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

[CreateAssetMenu(fileName = "IAPConfig", menuName = "Economy/Create IAPConfig", order = 2)]
public class IAPConfig : ScriptableObject
{
    [SerializeField] private Product[] testProductIDs;

    [SerializeField] private Product[] iOS_ProductIDs;
    [SerializeField] private Product[] Android_ProductIDs;

    public Product[] Products => Android_ProductIDs;

    public Product GetProductById(string productID)
    {
        for (int i = 0; i < Products.Length; i++)
        {
            if (productID == Products[i].productID)
            {
                return Products[i];
            }
        }

        // With no matching ID, a default Product is returned, so callers get a null productID and
        // zero payoutCoins rather than an error.
        return new Product();
    }

    [Serializable]
    public struct Product
    {
        public string productID;
        public ProductType productType;
        public int payoutCoins;
        public Sprite sprite;
    }
}
