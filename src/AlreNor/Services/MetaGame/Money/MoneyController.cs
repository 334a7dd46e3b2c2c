using System;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Money
{
    // Payments in the game's currencies. No balance is kept on this side: a payment with an amount is accepted and
    // logged, and the server records what it bought. Real money (IAP) goes through the store, never through here.
    public static class MoneyController
    {
        public static IPromise<int> MockPayment(CURRENCY currency, int amount)
        {
            return Pay(currency, amount, TransactionSource.NONE);
        }

        // Resolves the amount paid; refuses IAP and an amount that is not positive (no price in that currency).
        public static IPromise<int> Pay(CURRENCY currency, int amount, TransactionSource source)
        {
            if (currency == CURRENCY.IAP)
                return Promise<int>.Rejected(new Exception("IAP payments go through the store"));
            if (amount <= 0)
                return Promise<int>.Rejected(new Exception("No price in " + CURRENCY_METHODS.GetString(currency)));
            Debug.Log("Paid " + amount + " " + CURRENCY_METHODS.GetString(currency) + " (" + source + ")");
            return Promise<int>.Resolved(amount);
        }
    }
}
