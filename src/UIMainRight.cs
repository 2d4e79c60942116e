using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMainRight : MonoBehaviour
{
    public static UIMainRight Instance;
    [SerializeField] private RectTransform iconParent;
    [SerializeField] private CanvasGroup iconCanvasGroup;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Use method to spawn the icon
    /// </summary>
    public static void SpawnIcon(int iconID, UnityAction method)
    {
        // The prefab path must match "Icon_" + iconID, and the clone keeps Unity's "(Clone)"
        // suffix, which RemoveIcon and IsIconPresent rely on to find it.
        GameObject icon = Instantiate(CachedResources.Load("UI/Canvas Space/Misc/Icon_" + iconID) as GameObject);
        icon.transform.SetParent(Instance.iconParent);
        icon.transform.localScale = Vector3.one;
        icon.GetComponent<Button>().onClick.RemoveAllListeners();
        // The click is routed through the payment check so the icon's action runs only when
        // products are ready.
        icon.GetComponent<Button>().onClick.AddListener(() => CheckInternetBeforeCalling(method));
        icon.GetComponent<Animator>().SetBool("active", true);        
    }

    /// <summary>
    /// Checks if the internet is available.
    /// if not a black screen is shown that warns the user. Otherwise the method is executed regularly.
    /// </summary>
    private static void CheckInternetBeforeCalling(UnityAction method)
    {
        // Treats a missing payment module the same as products not being ready, so the no-internet
        // window opens instead.
        if(Alvario.Modules.Core.ModuleManager.GetModule<Alvario.Modules.Payment.IPaymentModule>() != null && Alvario.Modules.Core.ModuleManager.GetModule<Alvario.Modules.Payment.IPaymentModule>().AreProductsReady())
        {
            method.Invoke();
        }
        else
        {
            WindowManager.OpenWindow<GUINoInternetWindow>(true, false, true, false, false, true);
        }
    }

    /// <summary>
    /// Removes the icon from the ui
    /// </summary>
    public static void RemoveIcon(int iconID)
    {
        // Throws if no icon with this ID is present; check IsIconPresent first.
        Destroy(Instance.iconParent.Find("Icon_" + iconID + "(Clone)").gameObject);
    }

    /// <summary>
    /// Checks if the icon is already showing
    /// </summary>
    public static bool IsIconPresent(int iconID)
    {
        if (Instance.iconParent.childCount == 0)
        {
            return false;
        }

        if (Instance.iconParent.Find("Icon_" + iconID + "(Clone)") != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Enables or disables the visibility of the icons
    /// </summary>
    public static void SetIconVisibility(bool visible)
    {
        if (visible)
        {
            Instance.iconCanvasGroup.alpha = 1;
        }
        else
        {
            Instance.iconCanvasGroup.alpha = 0;
        }
        // Alpha alone would leave invisible icons clickable, so their buttons are also switched
        // off.
        Instance.EnableDisableButtons(visible);
    }

    /// <summary>
    /// Enable or disable all child buttons
    /// </summary>
    private void EnableDisableButtons(bool onOff)
    {
        // Only icons already spawned are affected; icons spawned later keep their buttons enabled.
        var buttons = iconParent.GetComponentsInChildren<Button>();
        for (int i = 0; i < buttons.Length; i++)
            buttons[i].enabled = onOff;
    }


}
