/*
 * Sets up the payment module for a demo scene. It reuses a PaymentModule already in the scene or
 * creates one, keeps it across scene loads and registers it with ModuleManager. It then gives it
 * three sample items and fixed game, server, player and URL settings, and hooks each module event
 * to a log handler before starting store initialization. Purchase turns an item index into a
 * purchase through the registered module.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Alvario.Modules.Core;

namespace Alvario.Modules.Payment.Example
{
    public class Example : MonoBehaviour
    {
        /// <summary>
        /// Order matters here: Purchase indexes into this list, and the module treats the first
        /// entry as the reference item for price-per-coin and currency-symbol lookups.
        /// </summary>
        protected readonly List<PaymentItem> TestPaymentItems = new List<PaymentItem>()
        {
            new PaymentItem()
            {
                BonusValue = 10,
                Value = 20,
                IsBonusOffer = false,
                PackageId = "com.alvario.package01",
                Tier = "1"
            },
            new PaymentItem()
            {
                BonusValue = 15,
                Value = 40,
                IsBonusOffer = false,
                PackageId = "com.alvario.package02",
                Tier = "2"
            },
            new PaymentItem()
            {
                BonusValue = 30,
                Value = 100,
                IsBonusOffer = false,
                PackageId = "com.alvario.package03",
                Tier = "3"
            },
        };

        private void Start()
        {
            var module = (FindObjectOfType<PaymentModule>() ?? new GameObject().AddComponent<PaymentModule>());

            // Keeps the module object alive across scene loads, so a reloaded scene finds it again
            // through FindObjectOfType instead of creating a second one.
            DontDestroyOnLoad(module as PaymentModule);

            ModuleManager.RegisterModule((IPaymentModule) module);
            module.SetPaymentItems(TestPaymentItems);
            module.SetGameId(101);
            module.SetPaymentUrl("127.0.0.1");
            module.SetPlayerId(1);
            module.SetServerId(1);

            // Each handler is removed before it is added, so running Start again against the same
            // module does not subscribe it twice.
            module.OnError -= OnPaymentError;
            module.OnError += OnPaymentError;

            module.OnPaymentInitialized -= OnPaymentInitialized;
            module.OnPaymentInitialized += OnPaymentInitialized;

            module.OnPaymentSuccessfully -= OnPaymentSuccessfully;
            module.OnPaymentSuccessfully += OnPaymentSuccessfully;

            module.OnProductRestored -= OnProductRestored;
            module.OnProductRestored += OnProductRestored;

            module.OnPurchase -= OnPaymentPurchase;
            module.OnPurchase += OnPaymentPurchase;

            module.OnUserCanceled -= OnUserCanceled;
            module.OnUserCanceled += OnUserCanceled;


            // Runs last so that items and ids are already set; Initialize reports an error instead
            // of starting when the item list is empty.
            module.Initialize();
        }

        private void OnUserCanceled()
        {
            Debug.LogWarning("User canceled payment");
        }

        private void OnPaymentPurchase(Product product)
        {
            Debug.Log("User purchased product " + product.metadata.localizedTitle);
        }

        private void OnPaymentSuccessfully(Product product)
        {
            Debug.Log("Payment server validated the user's purchase");
        }

        private void OnProductRestored(Product product)
        {
            Debug.Log ("The item " + product.definition.storeSpecificId + " has been restored.");
        }

        private void OnPaymentInitialized()
        {
            Debug.Log("Payment successfully initialized");
        }

        private void OnPaymentError(string msg)
        {
            Debug.LogError("Error occurred:" + msg);
        }

        public void Purchase(int package)
        {
            // Out-of-range indexes are ignored silently; for example, index 3 with three items
            // returns without a purchase.
            if (package < 0 || package >= TestPaymentItems.Count)
            {
                return;
            }

            ModuleManager.GetModule<IPaymentModule>().Purchase(TestPaymentItems[package].PackageId);
        }

        private void OnDestroy()
        {
            // Unregisters every module, not only the payment module, whenever this object is
            // destroyed.
            ModuleManager.UnregisterAllModules();
        }
    }
}
