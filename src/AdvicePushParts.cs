using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Inspector references for the settings window's advice and push tab. There is one push toggle
/// per entry of NotificationManager.NotificationsAllowed and one advice toggle per entry of
/// AdviceManager.AdviceSettings.
/// </summary>
public class AdvicePushParts : MonoBehaviour
{
    public Button AdviceButton;
    public Button PushButton;
    public TextMeshProUGUI AdviceButtonText;
    public TextMeshProUGUI PushButtonText;

    public GameObject AdvicesParent;
    public TextMeshProUGUI FeedFellieText;
    public TextMeshProUGUI CollectFellieText;
    public TextMeshProUGUI BuildEnclosureText;
    public TextMeshProUGUI ServeCustomerText;
    public TextMeshProUGUI SummonFellieText;
    public TextMeshProUGUI FreeFieldText;
    public TextMeshProUGUI StartProductionText;
    public TextMeshProUGUI ActivateDecoText;
    public TextMeshProUGUI CollectDecoText;
    public TextMeshProUGUI LevelFellie;
    public GameObject[] AdviceToggles = new GameObject[10];
    public GameObject ManageAdviceToggle;
    public TextMeshProUGUI ManageAdvicesText;

    public GameObject PushParent;
    public TextMeshProUGUI NewQuestText;
    public TextMeshProUGUI CollectFellieProductText;
    public TextMeshProUGUI CollectProductText;
    public TextMeshProUGUI CustomerArrivedText;
    public TextMeshProUGUI PlayReminderText;
    public GameObject[] PushToggles = new GameObject[5];
    public GameObject AllPushToggle;
    public TextMeshProUGUI AllPushText;
}
