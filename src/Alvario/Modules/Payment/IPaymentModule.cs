/*
 * Declares an in-app purchase module built on Unity IAP's Product type: events report
 * initialization, purchases, cancellation and errors, while methods set the items, player, game
 * and server ids and the payment URL, look up products by package id and start a purchase.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;
using Alvario.Modules.Core;

namespace Alvario.Modules.Payment
{
    public delegate void PaymentPurchaseCallback(Product product);

    public delegate void PaymentCallback();

    public delegate void PaymentErrorCallback(string message);

    public interface IPaymentModule : IModule
    {
        event PaymentErrorCallback OnError;

        event PaymentCallback OnPaymentInitialized;

        event PaymentPurchaseCallback OnPaymentSuccessfully;

        event PaymentPurchaseCallback OnPurchase;

        event PaymentCallback OnUserCanceled;

        bool IsInitialized { get; }

        void Initialize();

        void SetPaymentItems(ICollection<PaymentItem> items);

        List<PaymentItem> GetPaymentItems();

        bool AreProductsReady();

        Product GetProduct(string packageId);

        void Purchase(string packageId);

        void SetPlayerId(long playerId);

        void SetPaymentUrl(string url);

        void SetGameId(int id);

        void SetServerId(int id);

        string GetLocalizedCurrencySymbol();
    }
}
