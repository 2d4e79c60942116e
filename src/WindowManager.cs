using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Opens, tracks and closes the GUI windows. A window is loaded from "UI/Canvas Space/" plus its
/// class name, placed under "UI Windows" and gets a blocker child that keeps input from what lies
/// under it. Menus (HUD bar, shop, building overlay) are opened with OpenMenu, one at a time, and
/// are not counted among the open windows.
/// </summary>
public class WindowManager
{
    public delegate void WindowsClosed();

    /// <summary>
    /// Raised when the last open window is closed.
    /// </summary>
    public static event WindowsClosed OnLastWindowClosed;

    public static WindowManager Instance { get; } = new WindowManager();

    /// <summary>
    /// The menu that is shown at the moment (set by GUIBaseWindow.Open for menus).
    /// </summary>
    public static GUIBaseWindow openMenu;

    /// <summary>
    /// The bottom HUD bar while it is open (set by GUIHUDWindow).
    /// </summary>
    public static GUIHUDWindow mainHUD;

    public static bool multiTouch;

    private const string WindowPath = "UI/Canvas Space/";

    private List<GUIBaseWindow> activeWindows = new List<GUIBaseWindow>();
    private static Queue<UnityAction> windowQueue = new Queue<UnityAction>();
    private static GUIBaseWindow blurredWindow;
    private static bool switchingMenu;

    /// <summary>
    /// Open windows in opening order, the topmost last. A window leaves the list when it is closed,
    /// before its fade-out.
    /// </summary>
    public List<GUIBaseWindow> ActiveWindows
    {
        get
        {
            activeWindows.RemoveAll(window => window == null);
            return activeWindows;
        }
    }

    /// <summary>
    /// Opens a window of type T on top of the others and returns it, or null when it is refused or
    /// queued. ignoreSimilarAction refuses a second window of the same type, closeAllWindows closes
    /// the open windows first, openOverEverything false queues the window until the open ones are
    /// closed, shouldBlur blurs the camera while it is open. withFoodButtons, animated and
    /// showChangeUI have no effect.
    /// </summary>
    public static T OpenWindow<T>(bool ignoreSimilarAction = true, bool closeAllWindows = false, bool openOverEverything = true, bool shouldBlur = false, bool withFoodButtons = false, bool animated = true, bool showChangeUI = true) where T : GUIBaseWindow
    {
        if (ignoreSimilarAction && IsWindowOpen<T>())
        {
            return null;
        }

        if (closeAllWindows)
        {
            CloseAllWindows();
        }

        if (!openOverEverything && IsAnyWindowOpen())
        {
            windowQueue.Enqueue(() => OpenWindow<T>(ignoreSimilarAction, false, true, shouldBlur, withFoodButtons, animated));
            return null;
        }

        T window = Spawn<T>();
        // Placed behind the window's content; GUIBaseWindow.Close turns it off.
        Object.Instantiate(Resources.Load<GUIBlocker>(WindowPath + "Blocker"), window.transform).transform.SetAsFirstSibling();
        // Listed before Open, so the window counts as open while its Open runs.
        Instance.ActiveWindows.Add(window);

        if (shouldBlur)
        {
            blurredWindow = window;
            CameraBlur.EnableBlur();
        }

        window.Open();
        return window;
    }

    /// <summary>
    /// The same flags under the names PremiumPayPopUp uses.
    /// </summary>
    public static T OpenWindow<T>(bool? onClickClose, bool? noFaderClick, bool? bigPicture, bool? openPremiumWindow, bool? asHighestPriority, bool? startFadein) where T : GUIBaseWindow
    {
        return OpenWindow<T>(onClickClose.Value, noFaderClick.Value, bigPicture.Value, openPremiumWindow.Value, asHighestPriority.Value, startFadein.Value);
    }

    /// <summary>
    /// Closes the open menu and shows the menu T instead. With ignoreSimilarAction an open menu of
    /// type T is returned as it is.
    /// </summary>
    public static T OpenMenu<T>(bool ignoreSimilarAction = true, bool closeAllWindows = false) where T : GUIBaseWindow
    {
        if (ignoreSimilarAction && openMenu != null && openMenu.GetType() == typeof(T))
        {
            return (T)openMenu;
        }

        if (closeAllWindows)
        {
            CloseAllWindows();
        }

        if (openMenu != null)
        {
            // The old menu closes as if clicked closed, but does not bring the HUD back.
            switchingMenu = true;
            openMenu.OnClickClose();
            switchingMenu = false;
        }

        T menu = Spawn<T>();
        menu.isMenu = true;
        menu.Open();
        return menu;
    }

    public static T GetActiveWindow<T>() where T : GUIBaseWindow
    {
        // The exact type: a OneButtonPopUp is not an open PremiumPayPopUp.
        return (T)Instance.ActiveWindows.FindLast(window => window.GetType() == typeof(T));
    }

    public static bool IsWindowOpen<T>() where T : GUIBaseWindow
    {
        return GetActiveWindow<T>() != null;
    }

    public static bool IsAnyWindowOpen()
    {
        return Instance.ActiveWindows.Count > 0;
    }

    /// <summary>
    /// Closes a window or menu. When a menu other than the HUD is closed, the HUD comes back; when
    /// the last window is closed, OnLastWindowClosed is raised and the next queued window opens.
    /// </summary>
    public static void CloseWindow(GUIBaseWindow window)
    {
        bool listed = Instance.ActiveWindows.Remove(window);
        if (!listed && !window.IsOpen)
        {
            return;
        }

        if (window == blurredWindow)
        {
            blurredWindow = null;
            CameraBlur.DisableBlur();
        }

        window.Close();

        if (window.isMenu)
        {
            if (openMenu == window)
            {
                openMenu = null;
            }

            if (!switchingMenu && !(window is GUIHUDWindow))
            {
                OpenMenu<GUIHUDWindow>();
            }
        }
        else if (listed && Instance.ActiveWindows.Count == 0)
        {
            if (OnLastWindowClosed != null)
            {
                OnLastWindowClosed();
            }

            if (windowQueue.Count > 0)
            {
                windowQueue.Dequeue()();
            }
        }
    }

    /// <summary>
    /// Closes every open window, topmost first, through its own OnClickClose. Menus stay.
    /// </summary>
    public static void CloseAllWindows()
    {
        List<GUIBaseWindow> windows = new List<GUIBaseWindow>(Instance.ActiveWindows);
        for (int i = windows.Count - 1; i >= 0; i--)
        {
            if (windows[i] != null)
            {
                windows[i].OnClickClose();
            }
        }
    }

    public static void ClearQueue()
    {
        windowQueue.Clear();
    }

    /// <summary>
    /// Blocks input on top of everything for one second, the time of a camera move.
    /// </summary>
    public static void SpawnTransitionBlocker()
    {
        GUIBlocker blocker = Object.Instantiate(Resources.Load<GUIBlocker>(WindowPath + "Blocker"), GameObject.Find("UI Windows").transform);
        Object.Destroy(blocker.gameObject, 1f);
    }

    private static T Spawn<T>() where T : GUIBaseWindow
    {
        return Object.Instantiate(Resources.Load<T>(WindowPath + typeof(T).Name), GameObject.Find("UI Windows").transform);
    }
}
