/*
 * Runs a scripted, step-by-step tutorial whose steps come from the first sheet of a JSON config,
 * and enforces them by catching taps on a blocking full-screen image. OnPointerDown raycasts the
 * GUI raycasters, then the physics scene, for an object named after the current step, forwards the
 * press to it and advances triggerIndex. OnPointerUp then forwards the release and updates the
 * overlay text, pointer arrow, camera centering and alien position for the new step. A step with
 * an empty trigger name hands control to WaitForEvent, which starts the next polling coroutine
 * from EventWaitingMethods. That coroutine advances triggerIndex and calls StartTutorial(true)
 * once its game condition holds, and both indexes are persisted through GameManager's save and
 * load events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TuneSDK;

/// <summary>
/// Expects an Image and a GraphicRaycaster on the same GameObject: the Image is the input blocker
/// toggled by every start and end method, and the raycaster is switched on by SetPointer and off by
/// ForceEndTutorial.
/// </summary>
public class TutorialManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static TutorialManager Instance;

    /// <summary>
    /// Set true by StartTutorial and by most checker coroutines, and false by EndTutorial and
    /// ForceEndTutorial; OnPointerDown ignores taps while it is false.
    /// </summary>
    public static bool tutorialRunning;

    /// <summary>
    /// Copied to PlayerManager.StartTutorial in Awake; nothing else in this class reads it.
    /// </summary>
    [SerializeField]
    private bool startTutorial;
    [SerializeField]
    private GameObject pointer;
    /// <summary>
    /// The arrow currently on screen; ResetPointer destroys it before SetPointer spawns a
    /// replacement, so at most one exists through these paths.
    /// </summary>
    private GameObject tempPointer;

    /// <summary>
    /// Snapshot and cleared when a production-check step starts, so entries must be added before
    /// that step is reached and do not carry over to the next production-check step.
    /// </summary>
    public List<BasicProduction> ProductionsToCheck = new List<BasicProduction>();
    /// <summary>
    /// Same snapshot-and-clear handling as ProductionsToCheck, used by the fellie production step.
    /// </summary>
    public List<Fellie> fellies = new List<Fellie>();

    private GUITutorialOverlay overlay;
    /// <summary>
    /// Keyed by the GameObject or collider name as it appears in hits, including any "(Clone)"
    /// suffix.
    /// </summary>
    private Dictionary<string, UnityAction> MethodsToTrigger = new Dictionary<string, UnityAction>();

    /// <summary>
    /// Consumed strictly in order, one entry per event step, with eventIndex as the cursor.
    /// </summary>
    private UnityAction[] EventWaitingMethods;

    private GameObject currentObject;
    private Image blockImage;
    /// <summary>
    /// Zero-based step index into the config arrays; config row triggerIndex + 1 holds the step
    /// because row 0 is the header.
    /// </summary>
    private int triggerIndex;
    /// <summary>
    /// Value of triggerIndex at the last ResetPointer; OnPointerUp compares against it to detect
    /// that a tap advanced the step.
    /// </summary>
    private int triggerIndexCheck;
    private int eventIndex;

    private Tutorial tutorialConfig;
    private string[] triggerObjects;
    private string[] textTags;
    private bool[] buttonEvents;
    private alienMoods[] moods;
    /// <summary>
    /// Stays null for a step whose exception cell is empty; callers test for null before indexing.
    /// </summary>
    private string[][] exceptionButtons;
    private string[] toPointAt;
    /// <summary>
    /// -1 means no camera move; any other value is the step index at which CenterCamToPosition
    /// centers on that step's toPointAt target.
    /// </summary>
    private int[] camCenterOnNext;
    /// <summary>
    /// -1 means leave the alien where it is; otherwise an index 0 to 5 into alienPositions.
    /// </summary>
    private int[] alienPositioningIndex;
    private int currentPositionIndex;

    private Vector2[] alienPositions;
    /// <summary>
    /// True when the aspect ratio is 1.7 or more; alienPositions is then never built, and
    /// OnPointerUp skips alien moves.
    /// </summary>
    private bool wideScreen;
    /// <summary>
    /// True while an event step's checker is pending; it blocks normal step taps, EndTutorial and a
    /// second WaitForEvent, and StartTutorial clears it.
    /// </summary>
    private bool waiting;
    private Coroutine pointerRoutine;
    private Coroutine camCenterRoutine;
    /// <summary>
    /// Target step of the latest camera centering; ResetPointer uses it to pick the longer pointer
    /// delay.
    /// </summary>
    private int nextCenterIndex;
    /// <summary>
    /// Number of GUI hits a tap must exceed before the GUI hits are searched; otherwise the physics
    /// raycast is used.
    /// </summary>
    private int castCount;
    /// <summary>
    /// Set by CenterCamToPosition from the moment its step is reached until the camera move is
    /// requested; OnPointerDown ignores taps meanwhile.
    /// </summary>
    private bool noInput;
    private GraphicRaycaster[] graphicRays;
    public static bool TutCamMovement;

    private void Awake()
    {
        Instance = this;

        // Removing before adding keeps this instance subscribed only once even if Awake runs
        // again.
        GameManager.OnSave -= SaveTutorialStats;
        GameManager.OnSave += SaveTutorialStats;

        GameManager.OnLoad -= LoadTutorialStats;
        GameManager.OnLoad += LoadTutorialStats;

        blockImage = GetComponent<Image>();

        // The dictionary and event array must exist before any step runs; LoadTutorialConfig then
        // sizes every per-step array from the config.
        SetMethodsToTriggerDictionary();
        SetEventWaitingArray();

        LoadTutorialConfig();

        // Example: 1920x1080 gives 1.78, so wideScreen is true and no positions are computed;
        // 1024x768 gives 1.33, so positions are built.
        if (((float)Screen.width / (float)Screen.height) < 1.7f)
        {
            wideScreen = false;
            CalculateAlienPositions();
        }
        else
        {
            wideScreen = true;
        }

        PlayerManager.StartTutorial = startTutorial;

        // Collected once here; raycasters created under GUIRoot later are not included in the tap
        // raycasts.
        graphicRays = GUIRoot.instance.GetComponentsInChildren<GraphicRaycaster>();
    }
	
    private void CalculateAlienPositions()
    {
        // Screen sizes are divided as integers before becoming floats. For 1024x768, y values are
        // 242 and 434 and x values are 256, 512 and 850 (170 * 5).
        float yPos_01 = ((Screen.height / 4) + 50);
        float yPos_02 = ((Screen.height / 2) + 50);

        float xPos_01 = Screen.width / 4;
        float xPos_02 = Screen.width / 2;
        float xPos_03 = (Screen.width / 6) * 5;

        // Indexes 0 to 2 share the smaller y and 3 to 5 the larger; within each trio x goes right,
        // middle, left.
        alienPositions = new Vector2[6];
        alienPositions[0] = new Vector2(xPos_03, yPos_01);
        alienPositions[1] = new Vector2(xPos_02, yPos_01);
        alienPositions[2] = new Vector2(xPos_01, yPos_01);
        alienPositions[3] = new Vector2(xPos_03, yPos_02);
        alienPositions[4] = new Vector2(xPos_02, yPos_02);
        alienPositions[5] = new Vector2(xPos_01, yPos_02);
    }

    private void LoadTutorialConfig()
    {
        var jsonFile = Resources.Load("Configuration/tutorial") as TextAsset;
        string jsonString = jsonFile.text;
        tutorialConfig = JsonConvert.DeserializeObject<Tutorial>(jsonString);

        // Row 0 of the sheet is skipped, so a sheet with 11 rows yields 10 steps and row i + 1
        // fills step i.
        triggerObjects = new string[tutorialConfig.Sheets[0].Data.Count - 1];
        textTags = new string[triggerObjects.Length];
        buttonEvents = new bool[triggerObjects.Length];
        moods = new alienMoods[triggerObjects.Length];
        exceptionButtons = new string[triggerObjects.Length][];
        toPointAt = new string[triggerObjects.Length];
        camCenterOnNext = new int[triggerObjects.Length];
        alienPositioningIndex = new int[triggerObjects.Length];

        for (int i = 0; i < triggerObjects.Length; i++)
        {
            // Columns read per row: 1 trigger object name, 2 text tag, 3 mood, 4 button flag, 5
            // exceptions, 6 pointer target, 7 camera center step, 8 alien position.
            triggerObjects[i] = tutorialConfig.Sheets[0].Data[i + 1][1];
            textTags[i] = tutorialConfig.Sheets[0].Data[i + 1][2];
            // Parsed as float and then cast, so a cell such as "2.0" is accepted as mood 2.
            moods[i] = (alienMoods)(float.Parse(tutorialConfig.Sheets[0].Data[i + 1][3]));

            // Any non-empty cell marks the step as a button click; the cell's content is never
            // read.
            if (!string.IsNullOrEmpty(tutorialConfig.Sheets[0].Data[i + 1][4]))
            {
                buttonEvents[i] = true;
            }
            else
            {
                buttonEvents[i] = false;
            }

            if (!string.IsNullOrEmpty(tutorialConfig.Sheets[0].Data[i + 1][5]))
            {
                // Pipe-separated names, each trimmed, so "Foo | Bar" becomes "Foo" and "Bar"; the
                // first name also acts as an alternate trigger in OnPointerDown.
                string[] exceptions = tutorialConfig.Sheets[0].Data[i + 1][5].Split('|');

                exceptionButtons[i] = new string[exceptions.Length];

                for (int j = 0; j < exceptions.Length; j++)
                {
                    exceptionButtons[i][j] = exceptions[j].Trim();
                }
            }

            toPointAt[i] = tutorialConfig.Sheets[0].Data[i + 1][6];

            if (string.IsNullOrEmpty(tutorialConfig.Sheets[0].Data[i + 1][7]))
            {
                camCenterOnNext[i] = -1;
            }
            else
            {
                // Float parse then truncation, so "3.0" gives 3 and "3.9" also gives 3.
                camCenterOnNext[i] = (int)(float.Parse(tutorialConfig.Sheets[0].Data[i + 1][7]));
            }

            if (string.IsNullOrEmpty(tutorialConfig.Sheets[0].Data[i + 1][8]))
            {
                alienPositioningIndex[i] = -1;
            }
            else
            {
                alienPositioningIndex[i] = (int)(float.Parse(tutorialConfig.Sheets[0].Data[i + 1][8]));
            }
        }
    }

    /// <summary>
    /// Invoked by name through Invoke from ResetPointer; it quietly does nothing past the last
    /// step, when the step has no target, or when no object with that name is found.
    /// </summary>
    private void SetPointer() 
    {
        if(triggerIndex >= triggerObjects.Length || string.IsNullOrEmpty(toPointAt[triggerIndex]))
        {
            return;
        }

        GetComponent<GraphicRaycaster>().enabled = true;
        GameObject toPointAtObj = GameObject.Find(toPointAt[triggerIndex]);
        Vector3 toPointAtViewportPosition = Vector3.zero;

        if (toPointAtObj == null)
        {
            return;
        }

        Vector3 pointerUp;

        // UI objects are treated as already positioned in screen space, while world objects are
        // projected; either way pointerUp becomes a screen-space vector from the spawned arrow to
        // the target.
        if (toPointAtObj.GetComponent<RectTransform>() != null)
        {
            toPointAtViewportPosition = Camera.main.ScreenToViewportPoint(toPointAtObj.transform.position);
            tempPointer = SpawnPointer(toPointAtViewportPosition);
            
            pointerUp = (toPointAtObj.transform.position - tempPointer.transform.position);
            // Dividing by GUIRoot.scale changes only the length, not the direction, so it does not
            // affect where the arrow faces.
            tempPointer.transform.up = pointerUp/GUIRoot.scale;
        }
        else
        {
            toPointAtViewportPosition = Camera.main.WorldToViewportPoint(toPointAtObj.transform.position);
            tempPointer = SpawnPointer(toPointAtViewportPosition);

            pointerUp = (Camera.main.WorldToScreenPoint(toPointAtObj.transform.position) - tempPointer.transform.position);
            tempPointer.transform.up = pointerUp/GUIRoot.scale;
        }

        // The arrow bobs between 80% and 90% of the way to the target, so its tip stays short of
        // the target. Example: arrow at (100,100), target at (600,400), pointerUp (500,300), start
        // (500,340), end (550,370).
        Vector3 start = pointerUp * 0.8f + tempPointer.transform.position;
		Vector3 end = pointerUp * 0.9f + tempPointer.transform.position;

        tempPointer.SetActive(true);
        pointerRoutine = StartCoroutine(PointAt(start, end));
    }

    /// <summary>
    /// Places the new arrow near the viewport corner diagonally opposite the target's quadrant. For
    /// example, a target at viewport (0.3, 0.2) puts the arrow at (0.95, 0.95); a coordinate of
    /// exactly 0.5 takes the earlier branch.
    /// </summary>
    private GameObject SpawnPointer(Vector3 toPointAtViewPortPosition)
    {
        GameObject spawnedPointer = Instantiate(pointer);
        // Keeping the world position means the screen position set below is not altered by this
        // parent.
        spawnedPointer.transform.SetParent(transform, true);

        if (toPointAtViewPortPosition.x <= 0.5 && toPointAtViewPortPosition.y <= 0.5)
        {
            spawnedPointer.transform.position = Camera.main.ViewportToScreenPoint(new Vector3(0.95f, 0.95f, toPointAtViewPortPosition.z));
        }
        else if (toPointAtViewPortPosition.x <= 0.5 && toPointAtViewPortPosition.y >= 0.5)
        {
            spawnedPointer.transform.position = Camera.main.ViewportToScreenPoint(new Vector3(0.95f, 0.05f, toPointAtViewPortPosition.z));
        }
        else if (toPointAtViewPortPosition.x >= 0.5 && toPointAtViewPortPosition.y <= 0.5)
        {
            spawnedPointer.transform.position = Camera.main.ViewportToScreenPoint(new Vector3(0.05f, 0.95f, toPointAtViewPortPosition.z));
        }
        else if (toPointAtViewPortPosition.x >= 0.5 && toPointAtViewPortPosition.y >= 0.5)
        {
            spawnedPointer.transform.position = Camera.main.ViewportToScreenPoint(new Vector3(0.05f, 0.05f, toPointAtViewPortPosition.z));
        }

        return spawnedPointer;

    }

	/// <summary>
	/// Endless ping-pong of tempPointer between the two points; it ends only when ResetPointer
	/// stops pointerRoutine.
	/// </summary>
	private IEnumerator PointAt(Vector3 startPosition, Vector3 targetPosition)
    {
        bool forwardBackward = true;
        float timer = 0.0f;

        while (true)
        {
            timer += Time.deltaTime;

            if (forwardBackward)
            {
                tempPointer.transform.position = Vector3.Lerp(startPosition, targetPosition, timer);
                
                // Lerp clamps t at 1, so each leg takes just over a second and the arrow rests on
                // the end point for the final frame before turning around.
                if (timer > 1)
                {
                    forwardBackward = false;
                    timer = 0.0f;
                }
            }
            else
            {
                tempPointer.transform.position = Vector3.Lerp(targetPosition, startPosition, timer);
 
                if (timer > 1)
                {
                    forwardBackward = true;
                    timer = 0.0f;
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Undoes the Awake subscriptions so a disabled manager no longer saves or loads tutorial
    /// state.
    /// </summary>
    public void OnDisable()
    {
        GameManager.OnSave -= SaveTutorialStats;
        GameManager.OnLoad -= LoadTutorialStats;
    }

    /// <summary>
    /// Only the two indexes are persisted, as JSON under "tutorialData"; overlay, pointer and
    /// waiting state are rebuilt from them by the next StartTutorial.
    /// </summary>
    private void SaveTutorialStats()
    {
        TutorialData dataToSave = new TutorialData();
        dataToSave.triggerIndex = triggerIndex;
        dataToSave.eventIndex = eventIndex;

        SaveManager.Module.Set("tutorialData", (JsonConvert.SerializeObject(dataToSave)));
    }

    /// <summary>
    /// With no saved entry both indexes keep their current values, zero on a fresh start; a loaded
    /// eventIndex must match the number of event steps already passed or later event steps start
    /// the wrong checker.
    /// </summary>
    private void LoadTutorialStats()
    {
        if (SaveManager.Module.Get<string>("tutorialData") != null)
        {
            TutorialData tempData = JsonConvert.DeserializeObject<TutorialData>(SaveManager.Module.Get<string>("tutorialData"));

            triggerIndex = tempData.triggerIndex;
            eventIndex = tempData.eventIndex;
        }
    }

    /// <summary>
    /// Actions run when a step's trigger is hit. OnPointerDown uses the physics hit name directly,
    /// and uses the GUI trigger name only when the first exception equals it.
    /// </summary>
    private void SetMethodsToTriggerDictionary()
    {
        MethodsToTrigger.Add("Building22(Clone)", () =>
        {
            BuildingManager.Instance.ZoomToFoodProductionBuilding(Input.mousePosition);
        });

        // Tapping either the portal or the enclosure activates the portal and swaps the enclosure
        // entry, so a later enclosure tap activates the enclosure instead.
        MethodsToTrigger.Add("Portal", () =>
        {
            OpenPortalAndAddActivateEnclosureToTriggerDictionary();
        });

        MethodsToTrigger.Add("enclosure_9(Clone)", () =>
        {
            OpenPortalAndAddActivateEnclosureToTriggerDictionary();
        });

        MethodsToTrigger.Add("Right Button", () =>
        {
            CustomerManager.Instance.CreateTutorialCustomer();
        });

        MethodsToTrigger.Add("customer(Clone)", () =>
        {
            CustomerManager.Instance.OpenCustomerWindow(Input.mousePosition);
        });

        MethodsToTrigger.Add("questboard", () =>
        {
            QuestManager.Instance.OpenQuestWindow(Input.mousePosition);
        });

        MethodsToTrigger.Add("AcceptButton", CustomerManager.StopCounting);
		MethodsToTrigger.Add("NonRunningPin", CustomerManager.StartCounting);
    }

    private void OpenPortalAndAddActivateEnclosureToTriggerDictionary()
    {
        FellieManager.FellieEnclosures[0].Portal.ActivatePortal(true);
        // Remove comes first because Dictionary.Add throws on a key that already exists.
        MethodsToTrigger.Remove("enclosure_9(Clone)");
        MethodsToTrigger.Add("enclosure_9(Clone)", () =>
        {
            FellieManager.ActivateEnclosure(0, true);
        });
    }

    /// <summary>
    /// Entry n is started by the nth event step; each checker entry ends by advancing triggerIndex
    /// and calling StartTutorial(true), and the last entry finishes the tutorial.
    /// </summary>
    private void SetEventWaitingArray()
    {
        EventWaitingMethods = new UnityAction[]
        {
            new UnityAction(StartDisabledBuildingModusCheckerCoroutine),
            new UnityAction(() => { StartFellieSpawnCheckCoroutine(1, 1); }),
            new UnityAction(StartProductionCheckerCoroutine),
            new UnityAction(() => { StartProductCollectionCheckCoroutine(36, 15); }),
            new UnityAction(StartFellieProductionCheckerCoroutine),
            new UnityAction(StartDisabledBuildingModusCheckerCoroutine),
            new UnityAction(StartDisabledBuildingModusCheckerCoroutine),
            new UnityAction(StartProductionCheckerCoroutine),
            new UnityAction(StartExpGetterCheckCoroutine),
            new UnityAction(ForceEndTutorial)
        };
    }

    private void StartProductionCheckerCoroutine()
    {
        // Copying before clearing freezes the set being watched, so productions added afterwards
        // belong to a later step.
        StartCoroutine(FinishedProductionChecker(ProductionsToCheck.ToArray()));
        ProductionsToCheck.Clear();
    }

    private void StartFellieProductionCheckerCoroutine()
    {
        StartCoroutine(FellieProductionChecker(fellies.ToArray()));
        fellies.Clear();
    }

    private void StartProductCollectionCheckCoroutine(int resourceID, int amount)
    {
        StartCoroutine(CollectedProductionChecker(resourceID, amount));
    }

    private void StartExpGetterCheckCoroutine()
    {
        StartCoroutine(ExpGetterCheck());
    }

    private void StartDisabledBuildingModusCheckerCoroutine()
    {
        StartCoroutine(CheckForDisabledBuildingModus());
    }

    /// <summary>
    /// Hides the blocker so the player can act freely, then waits until BuildingManager leaves its
    /// active state; StartTutorial re-enables the blocker.
    /// </summary>
    IEnumerator CheckForDisabledBuildingModus()
    {
        blockImage.enabled = false;

        // One frame passes before the first check, so the state loop starts from the next frame's
        // state.
        yield return new WaitForEndOfFrame();

        while (BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active)
        {
            yield return new WaitForEndOfFrame();
        }

        triggerIndex++;
        StartTutorial(true);
    }

    /// <summary>
    /// Takes the experience value when the step starts as the baseline; any gain above it completes
    /// the step.
    /// </summary>
    IEnumerator ExpGetterCheck()
    {
        bool gotXP = false;
        int checkAmount = PlayerManager.Experience;

        tutorialRunning = true;

        while (!gotXP)
        {
            if(checkAmount < PlayerManager.Experience)
            {
                gotXP = true;
            }

            yield return new WaitForEndOfFrame();
        }

        triggerIndex++;
        StartTutorial(true);
    }

    /// <summary>
    /// Finishes only when every fellie's ProductionEndTime, compared in UTC, has passed. An empty
    /// array satisfies 0 == 0 and finishes in the first pass without yielding.
    /// </summary>
    IEnumerator FellieProductionChecker(Fellie[] fellies)
    {
        bool productionsFinished = false;
        int amountCheck = 0;

        tutorialRunning = true;

        while (!productionsFinished)
        {
            for (int i = 0; i < fellies.Length; i++)
            {
                if ((fellies[i].Data.ProductionEndTime - DateTime.UtcNow).TotalSeconds <= 0)
                {
                    amountCheck++;
                }
            }

            if (amountCheck == fellies.Length)
            {
                productionsFinished = true;
            }

            if (!productionsFinished)
            {
                // The count is rebuilt from zero on each pass so finished fellies are not counted
                // twice.
                amountCheck = 0;
                yield return new WaitForEndOfFrame();
            }
        }

        triggerIndex++;
        StartTutorial(true);
    }

    /// <summary>
    /// Same all-finished rule as FellieProductionChecker, judged by ProductionCounter reaching zero
    /// or below; an empty array finishes at once.
    /// </summary>
    IEnumerator FinishedProductionChecker(BasicProduction[] productions)
    {
        bool productionsFinished = false;
        int amountCheck = 0;

        tutorialRunning = true;

        while (!productionsFinished)
        {
            for (int i = 0; i < productions.Length; i++)
            {
                if (productions[i].ProductionCounter <= 0)
                {
                    amountCheck++;
                }
            }

            if (amountCheck == productions.Length)
            {
                productionsFinished = true;
            }

            if (!productionsFinished)
            {
                amountCheck = 0;
                yield return new WaitForEndOfFrame();
            }
        }

        triggerIndex++;
        StartTutorial(true);
    }

    /// <summary>
    /// Resource id 3 is checked through CustomerManager.NextCustomerTimer reaching zero instead of
    /// storage. Any other id waits for its storage count to reach the amount, for example 15 of
    /// resource 36 for the fourth event entry.
    /// </summary>
    IEnumerator CollectedProductionChecker(int resourceID, int amount)
    {
        bool productionsCollected = false;

        while (!productionsCollected)
        {
            if (resourceID != 3)
            {
                if (ProductionManager.Instance.GetStorageAmount(resourceID, true) >= amount)
                {
                    productionsCollected = true;
                }
            }
            else
            {
                if (CustomerManager.NextCustomerTimer <= 0)
                {
                    productionsCollected = true;
                }
            }

            if (!productionsCollected)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        triggerIndex++;
        StartTutorial(true);
    }

    /// <summary>
    /// Re-entry point after each checker and for the first step: clears waiting, shows the blocker,
    /// refreshes the overlay for triggerIndex and reschedules the arrow. Checkers pass true so
    /// windows opened during the event stay open.
    /// </summary>
    public void StartTutorial(bool keepWindowsOpen = false)
    {
        waiting = false;
        tutorialRunning = true;
        blockImage.enabled = true;

        if (!keepWindowsOpen)
        {
            WindowManager.CloseAllWindows();
        }

        OpenAndSetTutorialOverlay();

        ResetPointer();
    }

    private void ResetPointer()
    {
        // CancelInvoke drops any pending SetPointer call, so a quick series of step changes spawns
        // only one arrow.
        CancelInvoke();

        if(pointerRoutine != null)
        {
            StopCoroutine(pointerRoutine);
        }
        
        if (tempPointer != null)
        {
            Destroy(tempPointer);
        }

        // The 3.5 second delay outlasts the 2 second pause and 1 second move in
        // CenterCamToPosition (when the camera is already idle), so the arrow is aimed after the
        // camera has moved.
        if(triggerIndex != nextCenterIndex)
        {
            Invoke("SetPointer", 1.25f);
        }
        else
        {
            Invoke("SetPointer", 3.5f);
        }

        triggerIndexCheck = triggerIndex;
    }

    /// <summary>
    /// Does nothing while an event checker is pending; the overlay is closed but still referenced,
    /// and the GraphicRaycaster stays enabled, unlike ForceEndTutorial.
    /// </summary>
    public void EndTutorial()
    {
        if (waiting)
        {
            return;
        }

        overlay.Close(false);
        tutorialRunning = false;
        blockImage.enabled = false;
    }

    /// <summary>
    /// Runs as the final event entry: it closes the overlay if present, clears all tutorial flags,
    /// and reports a "TutorialComplete" event through Tune tagged with the player id. It also
    /// disables this object's raycaster and then runs the first-payment check.
    /// </summary>
    public void ForceEndTutorial()
    {
        if(overlay != null)
        {
            overlay.Close(false);
        }
        
        waiting = false;
        tutorialRunning = false;
        blockImage.enabled = false;

        Tune.SetUserId(PlayerManager.PlayerID.ToString());
		Tune.MeasureEvent("TutorialComplete");

        GetComponent<GraphicRaycaster>().enabled = false;

        PaymentManager.CheckFirstPayment();
    }

    /// <summary>
    /// Reached from OnPointerUp when the current step has no trigger name; the waiting guard stops
    /// a second checker from starting for the same step.
    /// </summary>
    public void WaitForEvent()
    {
        if (waiting)
        {
            return;
        }

        if (overlay != null && textTags[triggerIndex] != null)
        {
            overlay.SetCurrentStep(textTags[triggerIndex], moods[triggerIndex]);
        }
        else
        {
            overlay.Close(false);
            overlay = null;
        }

        waiting = true;

        // Once every entry has been used, nothing starts and waiting stays true until
        // StartTutorial runs.
        if (eventIndex < EventWaitingMethods.Length)
        {
            EventWaitingMethods[eventIndex].Invoke();
            eventIndex++;
        }
    }

    /// <summary>
    /// Creates the overlay on first use and otherwise only updates its text and mood for the
    /// current step.
    /// </summary>
    private void OpenAndSetTutorialOverlay()
    {
        SoundManager.PlayUISound("fluffy_globe",1f);

        if (overlay == null)
        {

            GameObject tutGO = Instantiate(CachedResources.Load<GameObject>("UI/Canvas Space/GUITutorialOverlay"));
            overlay = tutGO.GetComponent<GUITutorialOverlay>();

            overlay.transform.SetParent(GameObject.Find("UI Windows").transform);
            // Reset after reparenting because SetParent keeps world scale, which could leave a
            // non-unit local scale.
            overlay.transform.localScale = Vector3.one;

            // Steps with the same trigger name as the first step pass an extra flag to the
            // overlay; OnPointerUp applies the same rule.
            if (triggerObjects[triggerIndex] == triggerObjects[0])
            {
                overlay.SetCurrentStep(textTags[triggerIndex], moods[triggerIndex], true, true);
            }
            else
            {
                overlay.SetCurrentStep(textTags[triggerIndex], moods[triggerIndex], true);
            }
        }
        else
        {
            overlay.SetCurrentStep(textTags[triggerIndex], moods[triggerIndex]);
        }
    }

    private void StartFellieSpawnCheckCoroutine(int portalID, int fellieID)
    {
        StartCoroutine(CheckFellieSpawning(portalID, fellieID));
    }

    /// <summary>
    /// Searches enclosures whose portal has portalID for an active fellie with fellieID, checking
    /// every 5 seconds rather than every frame.
    /// </summary>
    private IEnumerator CheckFellieSpawning(int portalID, int fellieID)
    {
        bool fellieHasSpawned = false;
        int enclosureIndex = 0;

        tutorialRunning = true;

        while (!fellieHasSpawned)
        {
            for (int i = 0; i < FellieManager.FellieEnclosures.Count; i++)
            {
                if (FellieManager.FellieEnclosures[i].Data.PortalData.PortalID == portalID)
                {
                    for (int j = 0; j < FellieManager.FellieEnclosures[i].ActiveFellies.Count; j++)
                    {
                        if (FellieManager.FellieEnclosures[i].ActiveFellies[j].Data.ID == fellieID)
                        {
                            fellieHasSpawned = true;
                            break;
                        }
                    }

                    if(fellieHasSpawned)
                    {
                        enclosureIndex = i;
                        break;
                    }
                }
            }

            if(!fellieHasSpawned)
            {
                yield return new WaitForSeconds(5);
            }
        }

        triggerIndex++;
        StartTutorial(true);
    }

    /// <summary>
    /// While an event is pending, taps on the step's exception objects are still passed through.
    /// Every matching hit is handled, since the break leaves only the inner name loop.
    /// </summary>
    private void CallExceptions(PointerEventData data)
    {
        if(exceptionButtons[triggerIndex] == null)
        {
            return;
        }

        List<RaycastResult> hits = new List<RaycastResult>();

        for (int i = 0; i < graphicRays.Length; i++)
        {
            // Each raycaster appends to the same list, so hits gathers results from all GUI
            // raycasters.
            graphicRays[i].Raycast(data, hits);
        }

        // More than one hit is required, so a tap hitting only one GUI object passes nothing
        // through.
        if (hits.Count > 1)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                for (int j = 0; j < exceptionButtons[triggerIndex].Length; j++)
                {
                    if (hits[i].gameObject.name == exceptionButtons[triggerIndex][j] || 
                        hits[i].gameObject.name == exceptionButtons[triggerIndex][j] + "(Clone)")
                    {
                        if (buttonEvents[triggerIndex])
                        {
                            hits[i].gameObject.GetComponentInChildren<Button>().onClick.Invoke();
                        }
                        else
                        {
                            ExecuteEvents.ExecuteHierarchy(hits[i].gameObject, data, ExecuteEvents.pointerDownHandler);
                            // Remembered so OnPointerUp sends the matching pointer-up to the same
                            // object.
                            currentObject = hits[i].gameObject;
                        }

                        break;
                    }
                }
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Multi-touch gestures such as pinching are ignored by the tutorial entirely.
        if(Input.touchCount >= 2)
        {
            return;
        }

        if (waiting)
        {
            CallExceptions(eventData);

            return;
        }

        // Event steps have an empty trigger name, so taps are ignored there, as they are during
        // camera centering.
        if (!tutorialRunning || triggerIndex >= triggerObjects.Length || string.IsNullOrEmpty(triggerObjects[triggerIndex]) || noInput)
        {
            return;
        }

        // On steps sharing the first step's trigger name any GUI hit counts; on other steps more
        // than one GUI hit is needed before the GUI list is searched.
        if(triggerObjects[triggerIndex] == triggerObjects[0])
        {
            castCount = 0;
        }
        else
        {
            castCount = 1;
        }

        List<RaycastResult> hits = new List<RaycastResult>();

        for(int i = 0; i < graphicRays.Length; i++)
        {
            graphicRays[i].Raycast(eventData, hits);
        }

        if (hits.Count > castCount)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                // A hit matches the trigger by exact name, by its "(Clone)" form, or by the first
                // exception name.
                if ((hits[i].gameObject.name == triggerObjects[triggerIndex]) || (hits[i].gameObject.name == triggerObjects[triggerIndex] + "(Clone)")
                    || (exceptionButtons[triggerIndex] != null && hits[i].gameObject.name == exceptionButtons[triggerIndex][0]))
                {
                    if (buttonEvents[triggerIndex])
                    {
                        // Without exceptions the Button is searched from the hit downward; with
                        // exceptions it is searched upward from the hit.
                        if(exceptionButtons[triggerIndex] == null)
                        {
                            hits[i].gameObject.GetComponentInChildren<Button>().onClick.Invoke();
                        }
                        else
                        {
                            hits[i].gameObject.GetComponentInParent<Button>().onClick.Invoke();
                        }
    
                    }
                    else
                    {
                        ExecuteEvents.ExecuteHierarchy(hits[i].gameObject, eventData, ExecuteEvents.pointerDownHandler);
                        currentObject = hits[i].gameObject;
                    }

                    // For GUI hits the mapped action runs only when the first exception equals the
                    // trigger name.
                    if(MethodsToTrigger.ContainsKey(triggerObjects[triggerIndex]) && exceptionButtons[triggerIndex] != null
                        && exceptionButtons[triggerIndex][0] == triggerObjects[triggerIndex])
                    {
                        MethodsToTrigger[triggerObjects[triggerIndex]]();
                    }

                    // Advancing here, before the release, lets OnPointerUp see the next step and
                    // refresh overlay, pointer and camera for it.
                    triggerIndex++;

                    break;
                }
            }
        }
        else
        {
            RaycastHit hit;
            // Falls back to a physics hit under the mouse position. Example: on a "Portal" step,
            // hitting the Portal collider runs its action and advances the step.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                if (hit.collider.name == triggerObjects[triggerIndex] || hit.collider.name == triggerObjects[triggerIndex] + "(Clone)")
                {
                    if (MethodsToTrigger.ContainsKey(hit.collider.name))
                    {
                        MethodsToTrigger[hit.collider.name].Invoke();
                    }

                    triggerIndex++;

                    return;
                }
            }

            // A second physics ray accepts the first exception name as an alternate target for the
            // step.
            if (exceptionButtons[triggerIndex] != null)
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                {
                    if (hit.collider.name == exceptionButtons[triggerIndex][0])
                    {
                        if (MethodsToTrigger.ContainsKey(exceptionButtons[triggerIndex][0]))
                        {
                            MethodsToTrigger[exceptionButtons[triggerIndex][0]].Invoke();
                        }

                        triggerIndex++;

                        return;
                    }
                }
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if(Input.touchCount >= 2)
        {
            return;
        }

        // Past the last step, every release just ends the tutorial.
        if (triggerIndex >= triggerObjects.Length)
        {
            EndTutorial();
            return;
        }

        // Reads the camera setting of the step just reached, and starts centering before
        // ResetPointer so nextCenterIndex is current when the delay is chosen.
        if(camCenterOnNext[triggerIndex] != -1)
        {
            if(camCenterRoutine != null)
            {
                StopCoroutine(camCenterRoutine);
            }

            camCenterRoutine = StartCoroutine(CenterCamToPosition(camCenterOnNext[triggerIndex]));
            nextCenterIndex = camCenterOnNext[triggerIndex];
        }

        // Rebuilds the arrow only when the step changed since the last reset, so taps that miss
        // the trigger leave it alone.
        if (triggerIndex != triggerIndexCheck)
        {
            ResetPointer();
        }

        if (currentObject !=  null)
        {
            ExecuteEvents.ExecuteHierarchy(currentObject, eventData, ExecuteEvents.pointerUpHandler);
            currentObject = null;
        }

        if (overlay != null && triggerIndex < textTags.Length)
        {
            if (triggerObjects[triggerIndex] != triggerObjects[0])
            {
                overlay.SetCurrentStep(textTags[triggerIndex], moods[triggerIndex]);
            }
            else
            {
                overlay.SetCurrentStep(textTags[triggerIndex], moods[triggerIndex], false, true);
            }
        }

        // The step just reached is an event step, so its checker starts now.
        if (triggerIndex < triggerObjects.Length && string.IsNullOrEmpty(triggerObjects[triggerIndex]))
        {
            WaitForEvent();
        }

        // Moves the alien only when the target index changes and is set, and never on wide screens
        // because alienPositions is not built there.
        if(currentPositionIndex != alienPositioningIndex[triggerIndex] && alienPositioningIndex[triggerIndex] != -1 && !wideScreen)
        {
            overlay.StartAlienMoveRoutine(alienPositions[alienPositioningIndex[triggerIndex]]);
            currentPositionIndex = alienPositioningIndex[triggerIndex];
        }
    }

    /// <summary>
    /// Waits until triggerIndex reaches the given step, then blocks taps, waits for the camera to
    /// be idle, pauses 2 seconds, and shifts the camera so the target lands where the screen-center
    /// ray meets the floor.
    /// </summary>
    private IEnumerator CenterCamToPosition(int triggerIndexToWaitFor)
    {
        while(triggerIndexToWaitFor != triggerIndex)
        {
            yield return new WaitForEndOfFrame();
        }

        noInput = true;

        while(CameraManager.IsInAction)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(2);

        Vector3 targetPosition = GameObject.Find(toPointAt[triggerIndexToWaitFor]).transform.position;

        Vector3 centerScreenPosition = new Vector3(0.5f, 0.5f, 0f);
        Ray centerScreenRay = Camera.main.ViewportPointToRay(centerScreenPosition);

        RaycastHit groundHit;
        Physics.Raycast(centerScreenRay, out groundHit, 10000, BuildingManager.Instance.FloorLayer);

        // Example: screen center meets the floor at (10,0,5) and the target is at (14,0,2), so the
        // camera moves by (4,0,-3).
        Vector3 shiftVector = targetPosition - groundHit.point;

        Vector3 newCameraPosition = CameraManager.Instance.transform.position + shiftVector;

        // Height and rotation are kept, so the move is a pure horizontal pan.
        newCameraPosition.y = CameraManager.Instance.transform.position.y;
        Quaternion newOrientation = CameraManager.Instance.transform.rotation;

        CameraManager.MoveToPoint(newCameraPosition, newOrientation, 1.0f, true);

        // Input is unblocked as soon as the move is requested, not when it finishes.
        noInput = false;
    }

    /// <summary>
    /// JSON shape of the config: a list of sheets, each a grid of string cells; only Data of the
    /// first sheet is read here.
    /// </summary>
    public class Tutorial
    {
        public List<ExcelSheet> Sheets { get; set; }
    }

    public class ExcelSheet
    {
        public List<List<string>> Data { get; set; }
        public int MaxCols { get; set; }
        public int MaxRows { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// State persisted under "tutorialData": the step index and how many event checkers have been
    /// started.
    /// </summary>
    private class TutorialData
    {
        public int triggerIndex;
        public int eventIndex;
    }
}
