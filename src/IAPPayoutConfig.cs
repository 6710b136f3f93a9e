/*
 * Asset mapping product IDs to display payout data, with lookups searching only the Android array
 * exposed by Payouts.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "IAPPayoutConfig", menuName = "Economy/Create IAPPayoutConfig", order = 3)]
public class IAPPayoutConfig : ScriptableObject
{
    [SerializeField] private Payout[] iOS_Payouts;
    [SerializeField] private Payout[] Android_Payouts;

    public Payout[] Payouts => Android_Payouts; 

    public Payout GetPayoutById(string productID)
    {
        for (int i = 0; i < Payouts.Length; i++)
        {
            if (productID == Payouts[i].productID)
            {
                return Payouts[i];
            }
        }

        // An unknown ID yields a default Payout: null strings, isMultiplier false and quantity 0.
        return new Payout();
    }

    [Serializable]
    public struct Payout
    {
        public string productID;
        public string subtitle;
        public bool isMultiplier;
        public int quantity;
    }
}
