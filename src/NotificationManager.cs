/*
 * Schedules local notifications when the app loses focus, is paused or quits, and cancels them
 * once it comes back. Awake hooks the game's initialize, save and load events: initializing
 * fetches the notification module and clears what is pending, while save and load keep the
 * per-type flag array and the master switch as JSON strings. The scheduling flag makes focus loss,
 * pause and quit schedule one batch between returns. UpdateNotifications checks each flag index in
 * turn and calls the matching scheduler, and every request code is an enum value plus a small
 * offset.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Alvario.Modules.Core;
using Alvario.Modules.Notifications;

public class NotificationManager : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake, so the most recently awoken instance is the one exposed.
    /// </summary>
    public static NotificationManager Instance;

    /// <summary>
    /// These values are bases for RequestCode. Each scheduler adds an offset, so DaysOff gives
    /// codes 2, 3 and 4 and NewQuests gives 6.
    /// </summary>
    public enum NotificationTypes
    {
        DaysOff = 1,
        NewQuests = 5,
        FelliesDone = 10,
        NewCustomer = 15,
        AllProductionsFinished = 25
    }

    private bool scheduling;
    private static INotificationModule module;

    private void Awake()
    {
        Instance = this;
        // Removing before adding keeps a repeated Awake from subscribing the handler twice on the
        // static events.
        GameManager.OnInitialized -= Initialize;
        GameManager.OnInitialized += Initialize;

        GameManager.OnSave -= SaveSettings;
        GameManager.OnSave += SaveSettings;

        GameManager.OnLoad -= LoadSettings;
        GameManager.OnLoad += LoadSettings;
    }

    private void OnDisable()
    {
        GameManager.OnInitialized -= Initialize;
        GameManager.OnSave -= SaveSettings;
        GameManager.OnLoad -= LoadSettings;
    }

    private void Initialize()
    {
        // A new game starts with the third and fifth notification types turned off.
        if (GameManager.IsNewGame())
        {
            NotificationsAllowed = new[] {true, true, false, true, false};
        }

        // Until this runs, module is null and the focus, pause and quit handlers return at once,
        // so nothing is scheduled before initialization.
        module = ModuleManager.GetModule<INotificationModule>();
        module.CancelAllLocalNotifications();
        module.ClearAllNotifications();
    }

    private void SaveSettings()
    {
        SaveManager.Module.Set("notifications", JsonConvert.SerializeObject(NotificationsAllowed));
        SaveManager.Module.Set("generalNotifications", JsonConvert.SerializeObject(SendNotitifications));
    }

    private void LoadSettings()
    {
        // A missing key yields a four-entry array, which CheckNotificationsAllowedArray replaces
        // with the new-game defaults before any index is read.
        if (SaveManager.Module.Get<string>("notifications") != null)
        {
            NotificationsAllowed = JsonConvert.DeserializeObject<bool[]>(SaveManager.Module.Get<string>("notifications"));
        }
        else
        {
            NotificationsAllowed = new[] {true, true, true, true};
        }
        if (SaveManager.Module.Get<string>("generalNotifications") != null)
        {
            SendNotitifications = JsonConvert.DeserializeObject<bool>(SaveManager.Module.Get<string>("generalNotifications"));
        }
        else
        {
            SendNotitifications = true;
        }
    }

    public void OnApplicationQuit()
    {
        // Quitting schedules only if the game is initialized and no batch has been scheduled since
        // the app last came back.
        if (!GameManager.Instance.Initialized || scheduling || module == null || !SendNotitifications) return;
        
        UpdateNotifications();
        scheduling = true;
    }

    public void OnApplicationFocus(bool focus)
    {
        if (module == null || !SendNotitifications) return;
        // Regaining focus clears the flag and cancels pending notifications, so none of them fire
        // while the player is in the game.
        if (focus)
        {
            scheduling = false;
            module.CancelAllLocalNotifications();
        }
        else
        {
            if (!GameManager.Instance.Initialized || scheduling) return;
       
            UpdateNotifications();
            scheduling = true;
        }
    }

    public void OnApplicationPause(bool pause)
    {
        if (module == null || !SendNotitifications) return;
        // Pausing works like losing focus and resuming works like regaining it, so either path can
        // schedule, and the flag stops a pause followed by a focus loss from scheduling twice.
        if (pause)
        {
            if (!GameManager.Instance.Initialized || scheduling) return;
            UpdateNotifications();
            scheduling = true;
        }
        else
        {
            scheduling = false;
            module.CancelAllLocalNotifications();
        }
    }

    public static bool[] NotificationsAllowed;
    public static bool SendNotitifications;

    /// <summary>
    /// Replaces any array shorter than five with the new-game defaults, so reading indices 0 to 4
    /// in UpdateNotifications stays in range.
    /// </summary>
    public static void CheckNotificationsAllowedArray()
    {
        if (NotificationsAllowed.Length < 5)
        {
            NotificationsAllowed = new[] { true, true, false, true, false };
        }
    }

    private void UpdateNotifications()
    {
        // Nothing is scheduled during the tutorial. The same checks on initialization and the
        // master switch also run here because this method has its own callers.
        if (TutorialManager.tutorialRunning || !GameManager.Instance.Initialized || !SendNotitifications)
            return;

        CheckNotificationsAllowedArray();

        if (NotificationsAllowed[0])
        {
            SetOfflineNotifications();
        }
        if (NotificationsAllowed[1])
        {
            SetNewQuestNotification();
        }
        if (NotificationsAllowed[2])
        {
            SetFellieProductionNotification();
        }
        if (NotificationsAllowed[3])
        {
            SetCustomerArrivalNotifications();
        }
        if (NotificationsAllowed[4])
        {
            SetAllProductionsFinishedNotification();
        }
    }

    private void SetOfflineNotifications()
    {
        // Three reminders share one description and fire 1, 7 and 14 days from now, each with its
        // own request code.
        UniqueNotification dayReminder = new UniqueNotification()
        {
            ActionButtonText = TranslationManager.GetTranslation("notification_fellie_header_1"),
            NotificationText = TranslationManager.GetTranslation("notification_fellie_description"),
            FireDateTime = DateTime.Now + TimeSpan.FromHours(24),
            RequestCode = (uint) NotificationTypes.DaysOff+1
        };
        module.ScheduleLocalNotification(dayReminder);
        
        UniqueNotification weekReminder = new UniqueNotification()
        {
            ActionButtonText = TranslationManager.GetTranslation("notification_fellie_header_2"),
            NotificationText = TranslationManager.GetTranslation("notification_fellie_description"),
            FireDateTime = DateTime.Now + TimeSpan.FromHours(168),
            RequestCode = (uint) NotificationTypes.DaysOff+2
        };
        module.ScheduleLocalNotification(weekReminder);
        
        UniqueNotification twoWeekReminder = new UniqueNotification()
        {
            ActionButtonText = TranslationManager.GetTranslation("notification_fellie_header_3"),
            NotificationText = TranslationManager.GetTranslation("notification_fellie_description"),
            FireDateTime = DateTime.Now + TimeSpan.FromHours(336),
            RequestCode = (uint) NotificationTypes.DaysOff+3
        };
        module.ScheduleLocalNotification(twoWeekReminder);
    }

    private void SetFellieProductionNotification()
    {
        UniqueNotification productionNotification = new UniqueNotification()
        {
            ActionButtonText = TranslationManager.GetTranslation("notification_fellie_production"),
            NotificationText = TranslationManager.GetTranslation("notification_fellie_production_description"),
            FireDateTime = DateTime.Now + FellieManager.GetLongestProductionTime(),
            RequestCode = (uint)NotificationTypes.FelliesDone+1
        };
        module.ScheduleLocalNotification(productionNotification);
    }

    private void SetNewQuestNotification()
    {
        // The time left until local midnight. At 22:30 this is 1 hour 30 minutes, so the
        // notification fires at 00:00.
        TimeSpan questTime = DateTime.Today.AddDays(1) - DateTime.Now;
        UniqueNotification newQuestNotification = new UniqueNotification()
        {
            ActionButtonText = TranslationManager.GetTranslation("notification_new_quests"),
            NotificationText = TranslationManager.GetTranslation("notification_new_quests_description"),
            FireDateTime = DateTime.Now + questTime,
            RequestCode = (uint)NotificationTypes.NewQuests+1
        };
        Debug.Log(DateTime.Now + questTime);
        module.ScheduleLocalNotification(newQuestNotification);
    }

    private void SetCustomerArrivalNotifications()
    {
        // One notification per arrival time, with request code 15 + i so each entry is distinct.
        var notificationTimes = CustomerManager.GetCustomerArrivalTimes();
        for (var i = 0; i < notificationTimes.Count; i++)
        {
            UniqueNotification newCustomerNotification = new UniqueNotification()
            {
                ActionButtonText = TranslationManager.GetTranslation("notification_new_customer"),
                NotificationText = TranslationManager.GetTranslation("notification_new_customer_description"),
                FireDateTime = DateTime.Now + notificationTimes[i],
                RequestCode = (uint)NotificationTypes.NewCustomer+(uint)i
            };
            module.ScheduleLocalNotification(newCustomerNotification);
        }
    }

    private void SetAllProductionsFinishedNotification()
    {
        UniqueNotification notf = new UniqueNotification()
        {
         ActionButtonText = TranslationManager.GetTranslation("notification_all_productions"),
            NotificationText = TranslationManager.GetTranslation("notification_all_productions_description"),
            RequestCode = (uint)NotificationTypes.AllProductionsFinished+1
        };

        // Both finish times are measured from now and the later one is used. With fellies
        // finishing in 2 hours and productions in 5, Compare is negative and the notification
        // fires in 5 hours.
        var fellieSeconds = DateTime.Now + FellieManager.GetLongestProductionTime();
        var productionSeconds = DateTime.Now + ProductionManager.GetLongestProductionTime();
        if (DateTime.Compare(fellieSeconds, productionSeconds) < 0)
        {
            notf.FireDateTime = productionSeconds;
        }
        else
        {
            notf.FireDateTime = fellieSeconds;
        }
        module.ScheduleLocalNotification(notf);
    }
}
