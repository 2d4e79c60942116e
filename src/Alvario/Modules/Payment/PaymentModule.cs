/*
 * Wraps Unity IAP so that purchases are checked by a game payment server before they are
 * confirmed. Initialize registers the configured items with the store and starts a ten-second
 * timeout, and the nested StoreListener forwards store callbacks into the module. ProcessPurchase
 * answers each store purchase with Pending and launches ServerPaymentRequest. That coroutine posts
 * a hashed form to ServerUrl with a retry and, on a good reply, confirms the transaction through
 * SetTransactionAsFinished. The store controller, extension provider and item list are static, so
 * they are shared by all instances and outlive a destroyed module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Object = UnityEngine.Object;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using Alvario.Crypto;

namespace Alvario.Modules.Payment
{
    public class PaymentModule : MonoBehaviour, IPaymentModule
    {
        /// <summary>
        /// Static and assigned in OnInitialized; both being non-null is what IsInitialized means,
        /// so after one successful initialization later instances count as initialized too.
        /// </summary>
        protected static IStoreController MyStoreController;
        protected static IExtensionProvider MyStoreExtensionProvider;

        /// <summary>
        /// Static list copied in by SetPaymentItems; its first entry is the reference item for the
        /// price-per-coin and currency-symbol lookups.
        /// </summary>
        protected static List<PaymentItem> PaymentItems;

        protected int ServerId = 1;
        protected IEnumerator CheckInitializedCoroutine;
        /// <summary>
        /// Read only on Android to pick the payment method; set through SetAndroidStore.
        /// </summary>
        protected AndroidStore CurrentAndroidStore;
        protected IEnumerator CurrentPaymentCoroutine;
        protected int GameId;
        protected StoreListener Listener;
        protected long PlayerId;
        /// <summary>
        /// Set when Purchase starts a store purchase and cleared only by SetTransactionAsFinished
        /// or OnPurchaseFailed. While it is set, Purchase refuses new purchases and ProcessPurchase
        /// treats the incoming purchase as one this client started.
        /// </summary>
        protected Product ProductPurchaseInProgress;
        /// <summary>
        /// Last purchase that arrived without a purchase started here; its transaction id is
        /// compared with the next such purchase so the same transaction is not sent to the server
        /// twice in a row.
        /// </summary>
        protected Product ProductPendingInProgress;
        protected string ServerUrl;
        protected IPurchasingModule PurchasingModule;

        /// <summary>
        /// Mixed into the hash input in BuildParams.
        /// </summary>
        protected string SecretKey { get { return "SECRET_KEY_PLACEHOLDER"; } }

        /// <summary>
        /// Numeric payment method sent to the server and mixed into the hash; it depends on the
        /// running platform and, on Android, on CurrentAndroidStore. Two Android stores throw
        /// NotImplementedException, an undefined store value throws ArgumentOutOfRangeException,
        /// and unlisted platforms return -1.
        /// </summary>
        protected int PaymentMethod
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                        return 64; // PaymentMethods.Active["ios_apple"]
                    case RuntimePlatform.OSXPlayer:
                        return 64; // PaymentMethods.Active["ios_apple"]
                    case RuntimePlatform.WindowsPlayer:
                        return 64;
                    case RuntimePlatform.WindowsEditor:
                        return 71; // PaymentMethods.Active["windows"]
                    case RuntimePlatform.IPhonePlayer:
                        return 64; // PaymentMethods.Active["ios_apple"]
                    case RuntimePlatform.Android:

                        switch (CurrentAndroidStore)
                        {
                            case AndroidStore.GooglePlay:
                                return 71;
                            case AndroidStore.AmazonAppStore:
                                return 88;
                            case AndroidStore.CloudMoolah:
                                throw new NotImplementedException("Store not yet supported!");
                                    
                            case AndroidStore.SamsungApps:
                                throw new NotImplementedException("Store not yet supported!");
                                    
                            case AndroidStore.NotSpecified:
                                return 71;
                                    
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    case RuntimePlatform.LinuxPlayer:
                        return 71;
                    case RuntimePlatform.WebGLPlayer:
                        return 71;
                    default:
                        return -1;
                }
            }
        }

        /// <summary>
        /// Becomes true as soon as ProcessPurchase has created a server request coroutine.
        /// </summary>
        public virtual bool RequestIsPending { get { return CurrentPaymentCoroutine != null; } }

        #region IModule implementation

        /// <summary>
        /// Listener exists only after this runs, and Initialize passes it to
        /// UnityPurchasing.Initialize, so this must be called before Initialize.
        /// </summary>
        public void OnRegister()
        {
            Listener = new StoreListener(this);
        }

        //Not needed
        public void OnGameInitialized()
        {
        }

        /// <summary>
        /// Drops the listener and every event subscriber; the static store state and item list are
        /// left as they are.
        /// </summary>
        public virtual void Dispose()
        {
            Listener = null;
            OnError = null;
            OnPaymentInitialized = null;
            OnPaymentSuccessfully = null;
            OnProductRestored = null;
            OnPurchase = null;
            OnUserCanceled = null;
        }

        #endregion

        #region IPaymentModule overrides

        public event PaymentPurchaseCallback OnPaymentSuccessfully;

        public event PaymentPurchaseCallback OnProductRestored;

        public event PaymentCallback OnUserCanceled;

        /// <summary>
        /// Checks the static controller and extensions, so it reports true for any instance once
        /// any instance has been initialized.
        /// </summary>
        public virtual bool IsInitialized
        {
            get { return MyStoreController != null && MyStoreExtensionProvider != null; }
        }

        public virtual void Initialize()
        {
            Debug.Log("Initializing..");
            // Stops a timeout left over from an earlier call so that only one timeout can report a
            // failure.
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
                
                CheckInitializedCoroutine = null;
            }

            // When already initialized, subscribers are told right away and the store is not
            // initialized again.
            if (IsInitialized)
            {
                if (OnPaymentInitialized != null)
                {
                    OnPaymentInitialized();
                }
                return;
            }
            if (PaymentItems == null || PaymentItems.Count <= 0)
            {
                Debug.LogWarning("No payment config!");
                if (OnError != null)
                {
                    OnError("No payment config!");
                }
                return;
            }

            if (PurchasingModule == null)
            {
                PurchasingModule = StandardPurchasingModule.Instance();
            }

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(PurchasingModule);

            // Items with an empty PackageId are skipped; each remaining item is registered under
            // its PackageId with its Type.
            foreach (var item in PaymentItems)
            {
                if (string.IsNullOrEmpty(item.PackageId))
                {
                    continue;
                }
                builder.AddProduct(item.PackageId, item.Type);
            }
            //Run till timeout, then report an error! 
            CheckInitializedCoroutine = CheckIfInitializingFailed();
            // The timeout starts before UnityPurchasing.Initialize so it is already running when
            // the store answers; OnInitialized or OnInitializeFailed stops it.
            StartCoroutine(CheckInitializedCoroutine);
            try
            {
                // Initialization is asynchronous, and its result arrives later through Listener.
                // Only exceptions thrown synchronously here reach the catch, which reports the
                // message together with the listener and builder.
                UnityPurchasing.Initialize(Listener, builder);
            }
            catch (Exception e)
            {
                if (OnError != null)
                {
                    OnError(e.Message + " | " + Listener + " | " + builder);

                }
            }


        }

        public virtual void SetPaymentItems(ICollection<PaymentItem> items)
        {
            // ToList builds a new list, so later changes to the caller's collection do not reach
            // the module.
            PaymentItems = items.ToList();
        }

        public virtual List<PaymentItem> GetPaymentItems()
        {
            // Only warns; the list is returned even before initialization.
            if (!IsInitialized)
            {
                Debug.LogWarning("Payment not yet initialized");
            }
            return PaymentItems;
        }

        public bool AreProductsReady()
        {
            // Ready means there are configured items and the store controller exposes at least one
            // product.
            if (PaymentItems == null || PaymentItems.Count == 0 || MyStoreController == null || 
                MyStoreController.products == null || MyStoreController.products.all.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public virtual Product GetProduct(string packageId)
        {
            // Dereferences MyStoreController, so it needs a finished initialization; callers treat
            // a null result as an unknown id.
            return MyStoreController.products.WithID(packageId);
        }


        public virtual float GetPricePerCoin()
        {
            var item = GetFirstPaymentItem();
            if (item == null)
            {
                return 0;
            }
            // Divides the first product's localized price by the first item's Value. For example,
            // a price of 1.99 with a Value of 20 gives 0.0995, which Math.Round turns into 0.10; a
            // Value of 0 makes the decimal division throw.
            var ppi = item.metadata.localizedPrice/PaymentItems[0].Value;
            return (float) Math.Round(ppi, 2);
        }

        public decimal GetPricePerIngameUnit(PaymentItem refItem)
        {
            var prod = GetProduct(refItem.PackageId);
            if (prod == null)
            {
                return new decimal(0);
            }
            // Localized price divided by IngameCurrency; for example, 4.99 for 500 units gives
            // 0.00998. An IngameCurrency of 0 makes the decimal division throw
            // DivideByZeroException.
            var price = prod.metadata.localizedPrice/(decimal) refItem.IngameCurrency;
            return price;
        }


        public decimal GetPricePer100IngameUnit(PaymentItem refItem)
        {
            var prod = GetProduct(refItem.PackageId);
            if (prod == null)
            {
                return new decimal(0);
            }
            // Multiplying IngameCurrency by 0.01 counts it in hundreds, so the result is the price
            // of 100 units; for example, 4.99 for 500 units divides by 5 and gives 0.998.
            var price = prod.metadata.localizedPrice/((decimal) refItem.IngameCurrency*new decimal(0.01));
            return price;
        }

        public virtual void Purchase(string packageId)
        {
            try
            {
                // A missing initialization only logs; a PlayerId of 0 throws but is caught below
                // and logged, so Purchase never throws to its caller.
                if (!IsInitialized)
                {
                    Debug.LogError("Purchasing item '" + packageId + "' failed! Purchasing not yet initialized!");
                    return;
                }

                if (PlayerId == 0)
                {
                    throw new InvalidOperationException(
                        "Player ID was not set! Check the module documentation for further informations!");
                }

                // Only one purchase runs at a time; the slot is freed when the transaction is
                // finished or the store reports a failure.
                if (ProductPurchaseInProgress != null)
                {
                    Debug.LogError("A purchase is already in process!");
                    return;
                }

                var product = MyStoreController.products.WithID(packageId);

                if (product != null && product.availableToPurchase)
                {
                    ProductPurchaseInProgress = product;

                    Debug.Log(string.Format("Purchasing product asynchronously: '{0}'", product.definition.id));
                    // The store answers later, through ProcessPurchase on success or
                    // OnPurchaseFailed on failure.
                    MyStoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogError("Purchasing item '" + packageId + "' failed! Product not available!" );
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Purchasing item '" + packageId + "' failed! Error: " + e);
            }
        }

        public virtual void RestorePurchases()
        {
            if (!IsInitialized)
            {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // RestorePurchases forces the Appstore Dialog to appear on iOS devices.
            // Therefor we only wan't to do this on iOs ;)
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");


                // Restoring goes through the Apple extension only on iOS and macOS players; the
                // callback just logs whether the restore ran.
                IAppleExtensions apple = MyStoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result +
                              ". If no further messages, no purchases available to restore.");
                });
                
            }
            else
            {
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }

        }

        public virtual void SetPlayerId(long playerId)
        {
            PlayerId = playerId;
            // Also stores the id in PlayerPrefs as a string under Payment_PlayerId.
            PlayerPrefs.SetString("Payment_PlayerId", PlayerId + "");
        }

        public void SetPaymentUrl(string url)
        {
            // Must be set before any server request, because BuildParams calls Contains on it and
            // a null value throws.
            ServerUrl = url;
        }

        public void SetAndroidStore(AndroidStore store)
        {
            CurrentAndroidStore = store;
        }

        public virtual void SetGameId(int id)
        {
            GameId = id;
        }

        public virtual void SetServerId(int id)
        {
            ServerId = id;
        }

        public virtual string GetLocalizedCurrencySymbol()
        {
            var product = GetFirstPaymentItem();
            if (product == null)
            {
                return string.Empty;
            }
            // Looks up the symbol for the first product's ISO currency code; returns empty when
            // that product is unavailable.
            return CurrencyList.GetSymbol(product.metadata.isoCurrencyCode);
        }

        public void SetTransactionAsFinished(Product product)
        {
            // Confirming tells the store the item was delivered; ProcessPurchase always returns
            // Pending, so this is where a transaction gets completed.
            MyStoreController.ConfirmPendingPurchase(product);

            //Client analytics

            Analytics.SetUserId(PlayerId + "");

            // Reports the transaction to Unity Analytics with the localized price and currency
            // code, under the player id set above.
            Analytics.Transaction(product.definition.id, product.metadata.localizedPrice,
                product.metadata.isoCurrencyCode);

            // Frees the single purchase slot that Purchase checks.
            ProductPurchaseInProgress = null;
        }

        #endregion

        #region Events

        public event PaymentErrorCallback OnError;

        public event PaymentPurchaseCallback OnPurchase;

        public event PaymentCallback OnPaymentInitialized;

        #endregion

        /// <summary>
        /// Called by the store or by the timeout coroutine; the reason's enum name is logged and
        /// passed to OnError.
        /// </summary>
        protected virtual void OnInitializeFailed(InitializationFailureReason error)
        {
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
                CheckInitializedCoroutine = null;
            }

            Debug.LogWarning(Enum.GetName(typeof (InitializationFailureReason), error));
            if (OnError != null)
            {
                OnError(Enum.GetName(typeof (InitializationFailureReason), error));
            }
        }

        private void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("Purchase failed. Reason " + reason.ToString("g"));

            // Cleared before the events fire, so a handler can start a new purchase right away.
            ProductPurchaseInProgress = null;

            //User cancled payment
            if (reason == PurchaseFailureReason.UserCancelled)
            {
                // A user cancel goes only to OnUserCanceled; every other reason goes to OnError
                // together with the product id.
                if (OnUserCanceled != null)
                {
                    OnUserCanceled();
                }
                return;
            }
            if (OnError != null)
            {
                OnError(reason.ToString("g") + " \nProductID was: " + product.definition.id);
            }
        }

        /// <summary>
        /// Unity IAP calls this for each purchase, including ones not started by Purchase, such as
        /// purchases still unfinished from an earlier session. It returns Pending in every path, so
        /// completion waits for the server reply handled in ServerPaymentRequest.
        /// </summary>
        private PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            try
            {
                //On android we dont get a callback defore purchasing
                if (ProductPurchaseInProgress == null)
                {
                    // For a purchase this client did not start, a repeat of the last such
                    // transaction id is dropped; for example, two deliveries of transaction T1
                    // send only the first one to the server.
                    if (ProductPendingInProgress != null)
                    {
                        //Check if transactionId match
                        if (string.Equals(ProductPendingInProgress.transactionID,
                            e.purchasedProduct.transactionID, StringComparison.Ordinal))
                        {
                            Debug.LogWarning("Duplicate pendings");
                            return PurchaseProcessingResult.Pending;
                        }
                    }
                    ProductPendingInProgress = e.purchasedProduct;
                }

                Debug.Log("Purchase in progress " + e.purchasedProduct.transactionID);

                if (e.purchasedProduct == null)
                {
                    if (OnError != null)
                    {
                        OnError("Product purchase failed! Please contact our support team.");
                    }
                    return PurchaseProcessingResult.Pending;
                }

                // A server request is built only when the product has a non-empty id and a
                // non-empty store receipt.
                if (e.purchasedProduct != null &&
                    e.purchasedProduct.definition != null &&
                    e.purchasedProduct.definition.id.Length > 0 &&
                    e.purchasedProduct.receipt.Length > 0)
                {
                    // Creating the iterator does not run it; the request starts only with
                    // StartCoroutine below.
                    CurrentPaymentCoroutine = ServerPaymentRequest(e.purchasedProduct, e.purchasedProduct.receipt);
                }

                if (CurrentPaymentCoroutine == null)
                {
                    if (OnError != null)
                    {
                        OnError("Product purchase failed! Please contact our support team.");
                    }
                    return PurchaseProcessingResult.Pending;
                }

            StartCoroutine(CurrentPaymentCoroutine);
                // OnPurchase fires only for purchases started through Purchase; purchases arriving
                // without one go to the server without it.
                if (OnPurchase != null)
                {
                    if (ProductPurchaseInProgress != null)
                    {
                        OnPurchase(e.purchasedProduct);
                    }
                }

                return
                    PurchaseProcessingResult.Pending;
            }
            catch (Exception i)
            {
                // Any exception is logged and the purchase stays pending in the store.
                Debug.LogWarning(i);
                return PurchaseProcessingResult.Pending; 
            }
        }

        public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // The guard keeps the first controller and extensions; a later store initialization is
            // ignored and fires no event.
            if (IsInitialized)
            {
                return;
            }
            MyStoreController = controller;
            MyStoreExtensionProvider = extensions;
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
                CheckInitializedCoroutine = null;
            }
            Debug.Log("Payment successfully initialized. Controller: " + controller + ", Extensions: " + extensions);
            if (OnPaymentInitialized != null)
            {
                OnPaymentInitialized();
            }
        }

        protected virtual Product GetFirstPaymentItem()
        {
            if (!IsInitialized)
            {
                Debug.LogWarning("Payment not initialzed yet! Cannot return price per coin");
                return null;
            }
            if (PaymentItems == null || PaymentItems.Count == 0)
            {
                return null;
            }
            // Only the first configured item is looked up; the result feeds the price-per-coin and
            // currency-symbol methods.
            var product = GetProduct(PaymentItems[0].PackageId);
            if (product == null)
            {
                Debug.LogWarning("Product with id " + PaymentItems[0].PackageId +
                                 " not found! Cannot return price per coin");
                return null;
            }
            return product;
        }

        protected virtual void OnApplicationPause()
        {
            // Stops the initialization timeout when Unity sends the pause message.
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
            }
        }

        protected virtual IEnumerator CheckIfInitializingFailed()
        {
            // Counts frame time, not wall time: it adds Time.deltaTime once per frame and, after
            // 10 seconds in total without IsInitialized becoming true, reports AppNotKnown.
            float timer = 0;
            while (timer < 10)
            {
                if (IsInitialized)
                {
                    yield break;
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            OnInitializeFailed(InitializationFailureReason.AppNotKnown);
        }

        protected string FormToString(WWWForm form)
        {
            // Reads the form's encoded bytes as ASCII text for the error log.
            return Encoding.ASCII.GetString(form.data);
        }


        protected WWWForm BuildParams(Product product, string shopReceipt)
        {
            // A fresh 16-character receipt id per call goes both into the hash and into the
            // receipt_id field.
            var randomReceiptId = CryptoHelper.GetRandomString(16);

            // The hash input is these values joined in this exact order, so changing any value or
            // the order changes the MD5 digest sent in the hash field.
            var hash = "HASH_SALT_PLACEHOLDER" + SecretKey + PlayerId + GameId
                       + "de"
                       + ServerId
                       + PaymentMethod
                       + product.definition.id
                       + randomReceiptId;


            var hashMd5 = CryptoHelper.CreateMD5(hash);


            var form = new WWWForm();
            form.AddField("user", PlayerId + "");
            form.AddField("game", GameId);
            form.AddField("server", ServerId);

            form.AddField("hash", hashMd5);
            form.AddField("receipt_id", randomReceiptId);

            form.AddField("request", shopReceipt);

            // Uses one of two field-naming schemes for the same values: a URL containing
            // mobilepay.php gets land, packid and payart, and any other URL gets country,
            // packageId and payMethod.
            if (ServerUrl.Contains("mobilepay.php"))
            {
                form.AddField("land", "de");
                form.AddField("packid", product.definition.id);
                form.AddField("payart", PaymentMethod);
            }
            else
            {
                form.AddField("country", "de");
                form.AddField("packageId", product.definition.id);
                form.AddField("payMethod", PaymentMethod);
            }

            return form;
        }


        protected virtual IEnumerator ServerPaymentRequest(Product product,
            string shopReceipt)
        {
            // Being inside an iterator, this throws on the coroutine's first step when
            // StartCoroutine runs it, not when ProcessPurchase creates it.
            if (PlayerId == 0)
            {
                throw new System.Exception("Player Id may not be 0!");
            }
            var packageId = product.definition.id;

            // The form and its random receipt id are built once and reused for every try.
            var form = BuildParams(product, shopReceipt);

            var currentTry = 1;

            UnityWebRequest www;
            // The loop posts at most twice. For example, the first post fails and currentTry
            // becomes 2, so the loop runs again; a second failure makes it 3, which ends the loop.
            // Each failure is followed by a five-second wait.
            do
            {
                www = UnityWebRequest.Post(ServerUrl, form);
                // Turns off the Expect 100-continue handshake and chunked transfer, so the body
                // goes out in one piece.
                www.useHttpContinue = false;
                www.chunkedTransfer = false;
            

                Debug.Log(
                    string.Format("Contacting Alvario payment server because of purchase with id {1}...try #{0}", currentTry, product.transactionID));
                yield return www.Send();
                if (www.error == null && !www.isHttpError && !www.isNetworkError)
                {
                    break;
                }
                Debug.LogError("Got a WWW error (" + www.error + ") when contacting Alvario payment server. Params: " +
                               FormToString(form));
                ++currentTry;
                yield return new WaitForSeconds(5);
                if (!string.IsNullOrEmpty(www.downloadHandler.text) && www.error == null && !www.isHttpError && !www.isNetworkError)
                {
                    break;
                }
            } while (currentTry < 3);

            Debug.Log("Alvario payment server response was: " + www.downloadHandler.text);
            // When the last try fails, the transaction is not confirmed and stays pending in the
            // store.
            if (www.error != null || www.isHttpError || www.isNetworkError)
            {
                //Product need to validate again
                Debug.LogError("Giving up. Got a WWW error (" + www.error +
                               ") when contacting Alvario payment server. Package for player " + PlayerId +
                               " was " + packageId + ". Tried it " + currentTry + " times.");
                if (OnError != null)
                {
                    OnError("Giving up. Got a WWW error (" + www.error +
                               ") when contacting Alvario payment server. Package for player " + PlayerId +
                               " was " + packageId + ". Tried it " + currentTry + " times.");
                }
            }
            else
            {
                try
                {
                    var response =
                        JsonUtility.FromJson<ServerResponse>(www.downloadHandler.text);

                    if (response == null)
                    {
                        throw new NullReferenceException();
                    }

                    // A parsed reply is judged by Result first and then by ErrorCode; any other
                    // reply goes to OnServerError with its Message.
                    if (string.Equals(response.Result, "OK", StringComparison.Ordinal))
                    {
                        OnServerOk(product);
                    }

                    else if (string.Equals("P-M-1", response.ErrorCode, StringComparison.Ordinal))
                    {
                        // ErrorCode P-M-1 is handled as an already purchased transaction: it is
                        // confirmed anyway, and non-consumable products also raise
                        // OnProductRestored.
                        Debug.LogWarning(string.Format("User already purchased item with transactionId {0}",
                            product.transactionID));

                        //Payment completed successfully, let user have his item - no matter the server result
                        SetTransactionAsFinished(product);
                        
                        if (product.definition.type != ProductType.Consumable && OnProductRestored != null)
                        {
                            OnProductRestored(product);
                        }
                    }
                    else
                    {
                        OnServerError(product, response.Message);
                    }
                }
                catch (Exception e)
                {
                    // A reply that fails to parse as JSON, or parses to null, falls back to its
                    // raw text: exactly ok counts as success, and anything else is reported as an
                    // error.
                    Debug.LogWarning("Exception was thrown " + e);

                    //Dirty servant v2 check
                    if (string.Equals(www.downloadHandler.text, "ok"))
                    {
                        OnServerOk(product);
                    }
                    //Purchase but no request
                    else
                    {
                        OnServerError(product, www.downloadHandler.text);
                    }
                }
            }
        }

        //Everything is ok - unlock item etc
        protected void OnServerOk(Product product)
        {
            // Confirms the transaction before notifying subscribers, so OnPaymentSuccessfully
            // handlers see the purchase slot already cleared.
            Debug.Log("Payment server says that the purchase was successful.");

            SetTransactionAsFinished(product);
            if (OnPaymentSuccessfully != null)
            {
                OnPaymentSuccessfully(product);
            }
        }

        //Leave item, so user can try to validate it again
        protected void OnServerError(Product product, string message)
        {
            // The transaction is left unconfirmed, so it stays pending in the store and
            // ProductPurchaseInProgress stays set.
            Debug.LogError("Payment server responded with an error message: " + message);

            if (OnError != null)
            {
                OnError("Payment server responded with an error message: " + message);
            }
        }

        /// <summary>
        /// Implements IStoreListener and forwards each callback to the module, letting
        /// ProcessPurchase and OnPurchaseFailed stay private.
        /// </summary>
        protected class StoreListener : IStoreListener
        {
            readonly PaymentModule _paymentModule;

            public StoreListener(PaymentModule pm)
            {
                _paymentModule = pm;
            }

            public virtual void OnInitializeFailed(InitializationFailureReason error)
            {
                _paymentModule.OnInitializeFailed(error);
            }

            public virtual PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            {
                return _paymentModule.ProcessPurchase(e);
            }

            public virtual void OnPurchaseFailed(Product i, PurchaseFailureReason p)
            {
                _paymentModule.OnPurchaseFailed(i, p);
            }

            public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                _paymentModule.OnInitialized(controller, extensions);
            }
        }
    }
}
