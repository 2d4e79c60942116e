/*
 * Keeps screen-space pins over world objects and controls when they are shown. Awake loads the
 * three pin prefabs, creates the static lists and finds the canvas child that parents every pin.
 * Each frame Update projects every pin's target into canvas coordinates, enforces visibility
 * against global hiding and open windows, then sorts pins by camera distance and reorders their
 * siblings. GeneratePin and SignPinToPinlist add pins to the shared static lists, and HideAllPins
 * and ShowAllPins flip a global flag that Update also applies, with the show delayed by Invoke.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages all the pins on screen
/// </summary>
public class PinManager : MonoBehaviour
{
    public enum PinTypes
    {
        simple,
        deco,
        fellie
    }

    private DecoPin decoPinPrefab;
    private FelliePin felliePinPrefab;
    private Vector3 screenPosition;
    private Pin simplePinPrefab;
    private Image spriteBase;

    [SerializeField] private Canvas canvas;
    private Transform parent;
    private bool allPinsHidden;
    /// <summary>
    /// Static, so it outlives an instance; OnDisable clears it together with the pin lists.
    /// </summary>
    public static List<RectTransform> pinRects = new List<RectTransform>();

    private RectTransform parentRect;
    private Vector3 worldPosition;
    private bool	disablePinUpdate = false;

    public static PinManager Instance { get; set; }
    
    public static Transform PinParentTransform
    {
        get { return Instance.parent; }
    }

    public static List<Pin> PinList { get; set; }

    public static List<FelliePin> FelliePinList { get; set; }

    /// <summary>
    /// Starts false, so the first ShowHidePins call hides the pins.
    /// </summary>
    static bool showPinsNext;

    static void ShowHidePins()
    {
        if (showPinsNext)
        {
            ShowAllPins();
            showPinsNext = false;
        }
        else
        {
            HideAllPins();
            showPinsNext = true;
        }
    }

    /// <summary>
    /// Matches by reference and asks only the first match to destroy itself; Update skips destroyed
    /// entries.
    /// </summary>
    public static void DestroyPin(Pin pin)
    {
        for (var index = 0; index < PinList.Count; index++)
        {
            if (PinList[index] == pin)
            {
                PinList[index].DestroyYourself(0.01f);
                return;
            }
        }
    }

    public void AssignMethodToPin(Pin pin, UnityEngine.Events.UnityAction method)
    {
        var temp = pin.GetComponent<Button>();
        temp.onClick.AddListener(() => method());
    }

    public static Pin GeneratePin(Transform objTransform, PinTypes type)
    {
        if (type == PinTypes.simple)
        {
            // A simple pin is hidden at once if any window is open; deco and fellie pins skip that
            // check.
            var temp = Instantiate(Instance.simplePinPrefab);

            temp.transform.SetParent(Instance.parent, false);
            temp.transform.position = objTransform.position;
            temp.ObjectTransform = objTransform;

            PinList.Add(temp);
            pinRects.Add(temp.GetComponent<RectTransform>());
            temp.GetButtons();
            if (WindowManager.IsAnyWindowOpen())
            {
                HideAllPins();
            }
            SoundManager.PlayUISound("pin_in", 1.0f);

            return temp;
        }
        if (type == PinTypes.deco)
        {
            var temp = Instantiate(Instance.decoPinPrefab);

            temp.transform.SetParent(Instance.parent, false);
            temp.transform.position = objTransform.position;
            temp.ObjectTransform = objTransform;

            PinList.Add(temp);
            pinRects.Add(temp.GetComponent<RectTransform>());

            temp.GetButtons();
            SoundManager.PlayUISound("pin_in", 1.0f);
            return temp;
        }
        if (type == PinTypes.fellie)
        {
            var temp = Instantiate(Instance.felliePinPrefab);

            temp.transform.SetParent(Instance.parent, false);
            temp.transform.position = objTransform.position;
            temp.ObjectTransform = objTransform;

            PinList.Add(temp);
            // Fellie pins go in both lists, and an open enclosure window is told to move its pins.
            FelliePinList.Add(temp);
            pinRects.Add(temp.GetComponent<RectTransform>());

            temp.GetButtons();
            if (WindowManager.IsWindowOpen<GUIFellieEnclosure>())
            {
                WindowManager.GetActiveWindow<GUIFellieEnclosure>().StartPinMoveCoroutine();
            }
            return temp;
        }

        return new Pin();
    }

    public static void HideFelliePins()
    {
        foreach (var felliePin in FelliePinList)
        {
            felliePin.gameObject.SetActive(false);
        }
    }

    public static void ShowFelliePins(FellieEnclosure enclosure)
    {
        // Activates each active fellie's pin; the sound plays only when there is at least one,
        // after 0.6 s the first time an enclosure is shown and 0.25 s afterwards.
        foreach (var fellie in enclosure.ActiveFellies)
        {
            fellie.Pin.gameObject.SetActive(true);
        }


        if (enclosure.ActiveFellies.Count == 0)
        {
            return;
        }

        if (!enclosure.HasBeenActivated)
        {
            Instance.Invoke("DelayedSound",0.6f);
            enclosure.HasBeenActivated = true;      
        }
        else
        {
            Instance.Invoke("DelayedSound",0.25f);
        }
        
        WindowManager.GetActiveWindow<GUIFellieEnclosure>().NoMoreSounds = true;
    }

    void DelayedSound()
    {
        SoundManager.PlayUISound("fluffy_globe",1.0f);
    }

    public static void HideAllPins()
    {
        // CancelInvoke with no arguments cancels every pending Invoke on this component, including
        // a pending show or fellie sound.
        Instance.CancelInvoke();

        Instance.allPinsHidden = true;

        foreach (var pin in PinList)
        {
            if (pin.IgnoreGlobalShowHide)
                continue;
            if (pin is DecoPin)
                (pin as DecoPin).CheckOpacity();

            pin.gameObject.SetActive(false);
        }
    }

    public static void ShowAllPins()
    {
        Instance.CancelInvoke();

        Instance.allPinsHidden = false;

        if (PinList.Count > 0)
        {
            SoundManager.PlayUISound("pin_in", 1.0f);
        }

        // Pins reappear one second later, after the sound, via InvokedShowAllPins; a hide before
        // then cancels it.
        Instance.Invoke("InvokedShowAllPins", 1.0f);
    }

    void InvokedShowAllPins()
    {
        foreach (var pin in PinList)
        {
            if (pin.IgnoreGlobalShowHide)
                continue;
            if (pin is DecoPin)
                (pin as DecoPin).CheckOpacity();

            pin.gameObject.SetActive(true);

            pin.PinAnimator.SetBool("isVisible", true);
        }
    }

    public static void ShowHideSpecificIcon(bool showHide, Transform objTransform)
    {
        for (var index = 0; index < PinList.Count; index++)
        {
            if (PinList[index].ObjectTransform == objTransform)
            {
                // Only the first pin targeting this transform is changed.
                if (showHide)
                    PinList[index].PotentiallyVisible = true;
                else
                    PinList[index].PotentiallyVisible = false;
                return;
            }
        }
    }

    public static void EnablePinUpdate()
    {
        Instance.disablePinUpdate = false;
    }

    public static void DisablePinUpdate()
    {
        // While disabled, Update stops moving, showing, hiding and sorting every pin.
        Instance.disablePinUpdate = true;
    }

    void OnDisable()
    {
        
        // Clearing the static lists here means a reloaded scene starts with no stale pins.
        pinRects.Clear();
        PinList.Clear();
        FelliePinList.Clear();
    }

    void Awake()
    {
        Instance = this;
        simplePinPrefab = CachedResources.Load<Pin>("UI/Canvas Space/Pins/Simple Pin");
        decoPinPrefab = CachedResources.Load<DecoPin>("UI/Canvas Space/Pins/Deco Pin");
        felliePinPrefab = CachedResources.Load<FelliePin>("UI/Canvas Space/Pins/Fellie Pin");
        PinList = new List<Pin>();
        FelliePinList = new List<FelliePin>();
        parentRect = canvas.GetComponent<RectTransform>();
        // Every pin is parented to the "UI Pins" child, so that child must exist under the canvas.
        parent = Instance.canvas.transform.Find("UI Pins").transform;
    }

    void SortPinsAfterDistance()
    {
        if (PinList == null || PinList.Count == 0)
            return;
        // DistanceToCamera is negative, so ascending order puts far pins first. Distances 10 and
        // 30 become -10 and -30; the far pin gets sibling index 0 and the near one index 1, drawn
        // over it.
        PinList.Sort((x, y) => x.DistanceToCamera.CompareTo(y.DistanceToCamera));
        for (int i = 0; i < PinList.Count; i++)
        {
            PinList[i].transform.SetSiblingIndex(i);
        }
    }

    void Update()
    {
        UpdatePinPosition();
    }

    void UpdatePinPosition()
    {
        // Viewport coordinates 0 to 1 are scaled by the canvas size and shifted by half of it;
        // with 1920×1080 and viewport (0.75, 0.5) the pin lands at (480, 0).
        if (this.disablePinUpdate == true)
            return;
        for (var i = 0; i < PinList.Count; i++)
        {
            // check if object has been destroyed
            if (PinList[i] == null || PinList[i].ObjectTransform == null)
            {
                continue;
            }

            //Apply distance to camera
            PinList[i].DistanceToCamera = -(PinList[i].ObjectTransform.position - Camera.main.transform.position).magnitude;
            // Calculate the position of our pins
            // take the world position of our object we want to target and transform it into the viewport/screen space
            var pinViewPort = Camera.main.WorldToViewportPoint(PinList[i].ObjectTransform.position);

            // now transform the viewport point into canvas space, so we can set our canvas space pin our new position
            var pinCanvasSpace = new Vector2(
                ((pinViewPort.x * parentRect.sizeDelta.x) - (parentRect.sizeDelta.x * 0.5f)),
                ((pinViewPort.y * parentRect.sizeDelta.y) - (parentRect.sizeDelta.y * 0.5f)));

            // set the pin position
            PinList[i].GetComponent<RectTransform>().anchoredPosition = pinCanvasSpace;

            SetPinVisibility(PinList[i], screenPosition);
            
            // After SetPinVisibility, global hiding or any open window deactivates pins again
            // every frame, unless a pin ignores global show and hide.
            if (!PinList[i].IgnoreGlobalShowHide)
            {
                if (allPinsHidden)
                {
                    PinList[i].gameObject.SetActive(false);
                }

                if (WindowManager.IsAnyWindowOpen())
                {
                    PinList[i].gameObject.SetActive(false);
                }
            }
        }

        SortPinsAfterDistance();
    }

    public static void SignPinToPinlist(Pin pin)
    {
        // Adds no fellie-list entry and does no duplicate check; IsPinInPinlist tells whether the
        // pin is already listed.
        PinList.Add(pin);
        pinRects.Add(pin.GetComponent<RectTransform>());
        pin.transform.SetParent(Instance.parent, false);
    }
    
    void SetPinVisibility(Pin pin, Vector2 screenPosition)
    {
        
        // A pin inside the canvas rect is activated only when pins are not globally hidden and no
        // window is open; outside the rect, an active pin is deactivated.
        if (canvas.pixelRect.Contains(screenPosition) && !pin.isActiveAndEnabled && !pin.IgnoreGlobalShowHide)
        {
            if (!allPinsHidden && !WindowManager.IsAnyWindowOpen())
            {
                pin.gameObject.SetActive(true);
            }
        }
        else if (!canvas.pixelRect.Contains(screenPosition) && pin.isActiveAndEnabled && !pin.IgnoreGlobalShowHide)
        {
            pin.gameObject.SetActive(false);
        }
    }

    public static bool IsPinInPinlist(Pin pin)
    {
        if (PinList.Contains(pin))
            return true;
        return false;
    }
}
