/*
 * Grants purchase rewards, runs the starter-package offer window and connects the game's lifecycle
 * to a payment module. Start finds or creates the module, registers it and hooks both the
 * GameManager initialize, save and load events and the module's callbacks. On load, saved flags
 * and dates are restored, a rotation index is derived from elapsed weeks and the starter window
 * may reopen. On initialize, the offer icons are spawned and a coroutine waits for config packages
 * before configuring and starting the module. A successful purchase flows through
 * OnPaymentSuccessfully into GetPurchasedPackage, which grants presents, premium currency or
 * storage items and then saves the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ConfigSchemes;
using Newtonsoft.Json;
using TuneSDK;
using UnityEngine;
using UnityEngine.Purchasing;
using Alvario.Modules.Core;
using Alvario.Modules.Payment;
using Alvario.Modules.SaveLoad;
using Action = System.Action;

public class PaymentManager : MonoBehaviour
{
    /// <summary>
    /// Building gifted once, on the first purchase of any package other than the one early-return
    /// ID; set in the inspector.
    /// </summary>
    [SerializeField] public int firstPaymentBuildingID;
    /// <summary>
    /// Filled once config is available: the config packages in config order, then the starter
    /// package appended last. Purchase(int) indexes into this list.
    /// </summary>
    private readonly List<PaymentItem> paymentItems = new List<PaymentItem>();

    public static PaymentManager Instance;
    private IPaymentModule paymentModule;

    private bool firstPayment;
    /// <summary>
    /// Anchor date for CalculateRotationIndex; only its date part survives a save.
    /// </summary>
    private DateTime referenceDate;
    private bool startPackageAvailable;
    /// <summary>
    /// Deadline of the starter-package offer window. It stays null until CheckFirstPayment first
    /// sees the offer available, then is fixed at that moment plus two days.
    /// </summary>
    private DateTime? twoDaysReference;
    private int rotationIndex;
    private string url = "https://payment.example/mobile/";

    void Start()
    {
        Instance = this;
        // Removing before adding keeps at most one subscription of this instance's handler on each
        // event.
        GameManager.OnInitialized -= Initialize;
        GameManager.OnInitialized += Initialize;

        GameManager.OnSave -= SavePaymentData;
        GameManager.OnSave += SavePaymentData;

        GameManager.OnLoad -= LoadPaymentData;
        GameManager.OnLoad += LoadPaymentData;

        // Reuses a PaymentModule already in the scene, otherwise creates one on a new GameObject;
        // DontDestroyOnLoad then keeps it across scene loads.
        paymentModule =
            FindObjectOfType<PaymentModule>() ??
            new GameObject().AddComponent<PaymentModule>();

        DontDestroyOnLoad(paymentModule as PaymentModule);
        // Registering lets Purchase fetch the module through ModuleManager.GetModule.
        ModuleManager.RegisterModule(paymentModule);

        paymentModule.OnError -= OnPaymentError;
        paymentModule.OnError += OnPaymentError;

        paymentModule.OnPaymentInitialized -= OnPaymentInitialized;
        paymentModule.OnPaymentInitialized += OnPaymentInitialized;

        paymentModule.OnPaymentSuccessfully -= OnPaymentSuccessfully;
        paymentModule.OnPaymentSuccessfully += OnPaymentSuccessfully;

        paymentModule.OnPurchase -= OnPaymentPurchase;
        paymentModule.OnPurchase += OnPaymentPurchase;

        paymentModule.OnUserCanceled -= OnUserCanceled;
        paymentModule.OnUserCanceled += OnUserCanceled;
    }

    void OnDisable()
    {
        GameManager.OnInitialized -= Initialize;
        GameManager.OnSave -= SavePaymentData;
        GameManager.OnLoad -= LoadPaymentData;

        if (paymentModule != null)
        {
            paymentModule.OnError -= OnPaymentError;
            paymentModule.OnPaymentInitialized -= OnPaymentInitialized;
            paymentModule.OnPaymentSuccessfully -= OnPaymentSuccessfully;
            paymentModule.OnPurchase -= OnPaymentPurchase;
            paymentModule.OnUserCanceled -= OnUserCanceled;
        }
    }

    /// <summary>
    /// Runs on GameManager.OnInitialized, so icons are spawned before the module is configured, and
    /// module setup waits in a coroutine until config packages exist.
    /// </summary>
    private void Initialize()
    {
        CheckFirstPayment();
        StartCoroutine(InitializePayment());
    }

    /// <summary>
    /// All static accessors dereference Instance, so they need Start to have run first.
    /// </summary>
    public static int RotationIndex
    {
        get { return Instance.rotationIndex; }
    }

    public static List<PaymentItem> GetPaymentItems()
    {
        return Instance.paymentModule.GetPaymentItems();
    }

    public static string GetLocalizedCurrencySymbol()
    {
        return Instance.paymentModule.GetLocalizedCurrencySymbol();
    }

    public static Product GetProduct(string packageID)
    {
        return Instance.paymentModule.GetProduct(packageID);
    }

    public static void CheckFirstPayment()
    {
        // During the tutorial, or before Start has set Instance, no icons are spawned and the
        // window deadline is not started.
        if(TutorialManager.tutorialRunning || Instance == null)
            return;
        if (!Instance.firstPayment)
        {
            UIMainRight.SpawnIcon(IconTypes.FIRST_PAYMENT, () => { WindowManager.OpenWindow<GUIFirstPaymentWindow>(true, false, true, false, false, true); });
        }
        if (Instance.startPackageAvailable)
        {
            // The first check with the offer available starts the two-day window.
            if (Instance.twoDaysReference == null)
            {
                Instance.twoDaysReference = DateTime.UtcNow + TimeSpan.FromDays(2);
                UIMainRight.SpawnIcon(IconTypes.START_PACKAGE, () => { WindowManager.OpenWindow<GUIStartPackage>(true, false, true, false, false, true); });
            }
            else
            {
                // Remaining days decide the case. Example: 1.9 days left falls in the second
                // branch, which shows the icon and starts a countdown of 1.9 × 86400 = 164160
                // seconds; 1.0 day left only shows the icon; zero or less, or two days or more,
                // ends the offer.
                double remainingTime =Instance.twoDaysReference.Value.Subtract(DateTime.UtcNow).TotalDays;
                if (remainingTime < 1.8 && remainingTime > 0)
                {
                    UIMainRight.SpawnIcon(IconTypes.START_PACKAGE, () => { WindowManager.OpenWindow<GUIStartPackage>(true, false, true, false, false, true); });
                }
                else if(remainingTime < 2 && remainingTime > 0)
                {
                    UIMainRight.SpawnIcon(IconTypes.START_PACKAGE, () => { WindowManager.OpenWindow<GUIStartPackage>(true, false, true, false, false, true); });
                    Instance.StartCoroutine(Instance.CheckStarterPackageTime(Instance.twoDaysReference.Value.Subtract(DateTime.UtcNow).TotalSeconds));
                }
                else
                {
                    Instance.startPackageAvailable = false;
                }
            }
        }
    }

    /// <summary>
    /// Needs twoDaysReference to be set; reading Value on a null DateTime? throws
    /// InvalidOperationException.
    /// </summary>
    public static TimeSpan GetRemainingStarterPackageTime()
    {
        return Instance.twoDaysReference.Value.Subtract(DateTime.UtcNow);
    }

    IEnumerator CheckStarterPackageTime(double remainingTime)
    {
        // Counts down with Time.deltaTime once per frame, so the countdown advances only while
        // this coroutine keeps running, and then removes the icon and ends the offer.
        while (remainingTime > 0)
        {
            remainingTime -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        UIMainRight.RemoveIcon(IconTypes.START_PACKAGE);
        Instance.startPackageAvailable = false;
    }

    /// <summary>
    /// A null twoDaysReference is written as empty text, which LoadPaymentData reads back as
    /// "window not started". ReferenceDate is written as the stored reference date on every save.
    /// </summary>
    void SavePaymentData()
    {
        PaymentData paymentData = new PaymentData
        {
            FirstPayment = firstPayment,
            ReferenceDate = referenceDate.ToShortDateString(),
            TwoDaysReferenceDate = twoDaysReference.ToString(),
            StartPackageAvailable = startPackageAvailable
        };

        SaveManager.Module.Set("paymentData", JsonConvert.SerializeObject(paymentData));
    }

    void LoadPaymentData()
    {
        // A missing save entry means a new player: no first payment made, starter package
        // available, and a fixed default reference date.
        if(SaveManager.Module.Get<String>("paymentData") != null)
        {
            var paymentData = JsonConvert.DeserializeObject<PaymentData>(SaveManager.Module.Get<String>("paymentData"));

            firstPayment = paymentData.FirstPayment;
            // Both dates are saved in the device's culture. The reference date that it doesn't
            // read is tried in the invariant one; the two-day date reads back only under the
            // culture used when the save was written.
            if (!DateTime.TryParse(paymentData.ReferenceDate, out referenceDate))
                DateTime.TryParse(paymentData.ReferenceDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out referenceDate);

            if (!string.IsNullOrEmpty(paymentData.TwoDaysReferenceDate))
            {
                // DateTime.Parse throws on text it cannot read, unlike the TryParse used for the
                // reference date.
                twoDaysReference = DateTime.Parse(paymentData.TwoDaysReferenceDate);
            }
            startPackageAvailable = paymentData.StartPackageAvailable;
        }
        else
        {
            firstPayment = false;
            referenceDate = new DateTime(2017, 12, 12);
            startPackageAvailable = true;
        }
        // Rotation index and starter status are derived only after the saved values are in place.
        CalculateRotationIndex();
        CheckStarterPackageStatus();
    }

    void CheckStarterPackageStatus()
    {
        // A null deadline means the offer window never started, so nothing reopens on load;
        // otherwise the starter window opens at once or after the module reports initialized.
        if (twoDaysReference == null)
            return;
        if (startPackageAvailable && !TutorialManager.tutorialRunning)
        {
            if (paymentModule.IsInitialized)
                WindowManager.OpenWindow<GUIStartPackage>(true, false, true, false, false, true);
            else
                StartCoroutine(WaitForPaymentModuleInitialisation());
        }
    }

    IEnumerator WaitForPaymentModuleInitialisation()
    {
        // Polls once per frame; it keeps waiting as long as the module never becomes initialized.
        while (!paymentModule.IsInitialized)
            yield return new WaitForEndOfFrame();
        WindowManager.OpenWindow<GUIStartPackage>(true, false, true, false, false, true);
    }

    void CalculateRotationIndex()
    {
        var span = DateTime.UtcNow.Subtract(referenceDate);
        // Whole weeks since the reference date, wrapped at 30 and divided by 3, giving 0 to 9 for
        // non-negative spans. Example: 100 days → 14 weeks → 14 % 30 = 14 → 14 / 3 = 4.
        rotationIndex = ((span.Days / 7) % 30)/3;
        Debug.Log("rotationIndex:" + rotationIndex);
    }

    IEnumerator InitializePayment()
    {
        // SetPaymentItems returns false until config packages exist, so this retries every frame.
        while (!SetPaymentItems())
        {
            yield return new WaitForEndOfFrame();
        }
        paymentModule.SetPaymentItems(paymentItems);
        paymentModule.SetGameId(122);
        paymentModule.SetPaymentUrl(url);
        paymentModule.SetPlayerId(PlayerManager.PlayerID);
        paymentModule.SetServerId(1);
        // Initialize is called only after all the settings above are passed to the module.
        paymentModule.Initialize();
    }

    bool SetPaymentItems()
    {
        var premiumPackages = ConfigManager.GetPremiumPackages();
        // Returns before touching paymentItems, so a retry adds nothing twice.
        if (premiumPackages == null || premiumPackages.Count == 0)
            return false;
        for (int i = 0; i < premiumPackages.Count; i++)
        {
            var premiumObject = premiumPackages[i];

            var premiumPackage = new PaymentItem
            {
                PackageId = premiumObject.PACKAGE_ID,
                Tier = premiumObject.TIER,
                Value = premiumObject.VALUE,
                BonusValue = premiumObject.BONUS_VALUE,
                IsBonusOffer = premiumObject.IS_BONUS_OFFER
            };

            // A product type other than these three strings leaves Type unassigned by this switch.
            switch (premiumObject.PRODUCT_TYPE)
            {
                case "consumable":
                    {
                        premiumPackage.Type = ProductType.Consumable;
                        break;
                    }
                case "nonconsumable":
                    {
                        premiumPackage.Type = ProductType.NonConsumable;
                        break;
                    }
                case "subscription":
                    {
                        premiumPackage.Type = ProductType.Subscription;
                        break;
                    }
            }

            premiumPackage.BonusItems = premiumObject.BONUS_ITEMS;
            premiumPackage.IngameCurrency = premiumObject.INGAME_CURRENCY;

            paymentItems.Add(premiumPackage);
        }

        // The starter package carries no value or bonus items here; its rewards come from the
        // starter config in RedeemStarterPackage.
        var starterPackage = new PaymentItem
        {
            PackageId = "yummyislandstarterpackage",
            Tier = string.Empty,
            Value = 0,
            BonusValue = 0,
            IsBonusOffer = true,
            Type = ProductType.Consumable,
            BonusItems = new List<int>(),
            IngameCurrency = 0,
        };
        paymentItems.Add(starterPackage);

        return true;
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
        // Rewards are granted before the analytics event is sent and the game is saved, so the
        // save includes them.
        GetPurchasedPackage(product.definition.id);
        Tune.MeasureEvent(new TuneEvent("Purchase")
        {
            attribute1 = "event_key = purchased",
            attribute2 = "event_value = " + product.definition.id,
            attribute3 = "UserID = " + PlayerManager.PlayerID
        });

        Debug.Log("Payment server validated the user's purchase");
        GameManager.Instance.SaveGame(false);
    }

    void GetPurchasedPackage(string packageName)
    {
        // This package ID returns at once: no reward here and no first-payment gift.
        if (packageName == "yummiislandnoads")
            return;

        if (packageName != "yummyislandstarterpackage")
        {
            // Every other non-starter package also gifts building 147 + rotationIndex;
            // rotationIndex 4 gives building 151.
            PresentManager.AddPresent(presentType.Building,  147 + rotationIndex, 1);
        }
        else
        {
            RedeemStarterPackage();
            if(!firstPayment)
                RedeemFirstPaymentItem();
            return;
        }
        
        if(!firstPayment)
            RedeemFirstPaymentItem();
        
        // The first item with a matching ID grants either premium currency or its bonus items,
        // never both; currency wins when above zero. No match grants nothing more.
        for (int i = 0; i < paymentItems.Count; i++)
        {
            if (paymentItems[i].PackageId == packageName)
            {
                if (paymentItems[i].IngameCurrency > 0)
                {
                    PlayerManager.AddPremium(paymentItems[i].IngameCurrency);
                    return;
                }
                else if (paymentItems[i].BonusItems != null && paymentItems[i].BonusItems.Count > 0)
                {
                    for (int j = 0; j < paymentItems[i].BonusItems.Count; j++)
                    {
                        // Each bonus item ID adds one unit to storage.
                        ProductionManager.AddToStorages(paymentItems[i].BonusItems[j],1);
                    }
                    return;
                }
            }
        }
    }

    void RedeemFirstPaymentItem()
    {
        PresentManager.AddPresent(presentType.Building, firstPaymentBuildingID, 1);
        firstPayment = true;
        UIMainRight.RemoveIcon(IconTypes.FIRST_PAYMENT);
    }
    
    /// <summary>
    /// Grants each starter config entry, then closes the starter window if open, removes its icon
    /// and ends the offer.
    /// </summary>
    void RedeemStarterPackage()
    {
        var starterPackage = ConfigManager.GetStarterPackage();
        for (int i = 0; i < starterPackage.Count; i++)
        {
            var package = starterPackage[i];
            if (package.TYPE == "Currency")
            {
                // Currency entries map ID 0 to money, 1 to premium, 2 to experience and 3 to a
                // customer waiting-time reduction; other IDs grant nothing.
                switch (package.ID)
                {
                    case 0:
                        PlayerManager.AddMoney(package.AMOUNT);
                        break;
                    case 1:
                        PlayerManager.AddPremium(package.AMOUNT);
                        break;
                    case 2:
                        PlayerManager.AddExperience(package.AMOUNT);
                        break;
                    case 3:
                        CustomerManager.DecreaseWaitingTime(package.AMOUNT);
                        break;
                    default:
                        break;
                }
            }
            else if (package.AMOUNT == 1 || package.TYPE == "Resource")
            {
                // TYPE must match a presentType name exactly, or Enum.Parse throws
                // ArgumentException.
                PresentManager.AddPresent((presentType)Enum.Parse(typeof(presentType), package.TYPE), package.ID, package.AMOUNT);
            }
            else
            {
                // Other amounts become that many single presents; AMOUNT 3 gives three presents of
                // 1.
                for (int j = 0; j < package.AMOUNT; j++)
                {
                    PresentManager.AddPresent((presentType)Enum.Parse(typeof(presentType), package.TYPE), package.ID, 1);
                }
            }
        }
        if (WindowManager.IsWindowOpen<GUIStartPackage>())
            WindowManager.GetActiveWindow<GUIStartPackage>().OnClickClose();
        UIMainRight.RemoveIcon(IconTypes.START_PACKAGE);
        startPackageAvailable = false;
    }

    private void OnPaymentInitialized()
    {
        Debug.Log("Payment successfully initialized");
    }

    private void OnPaymentError(string msg)
    {
        Debug.LogError("Error occurred:" + msg);
    }

    /// <summary>
    /// A non-empty packageID wins over the index; an out-of-range index does nothing.
    /// </summary>
    public void Purchase(int package, string packageID = "")
    {
        if (!string.IsNullOrEmpty(packageID))
        {
            ModuleManager.GetModule<IPaymentModule>().Purchase(packageID);
        }
        else
        {
            if (package < 0 || package >= paymentItems.Count)
                return;
            ModuleManager.GetModule<IPaymentModule>().Purchase(paymentItems[package].PackageId);
        }
    }

    private void OnDestroy()
    {
        // Unity calls OnDisable before this, so the module's handlers are already detached.
        ModuleManager.UnregisterAllModules();
    }

    /// <summary>
    /// Serialized by Newtonsoft.Json under these field names; renaming a field makes earlier saves
    /// load that field as its default.
    /// </summary>
    class PaymentData
    {
        public bool FirstPayment;
        public string ReferenceDate;
        public bool StartPackageAvailable;
        public string TwoDaysReferenceDate;
    }
}
