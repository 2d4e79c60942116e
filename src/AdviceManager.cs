/*
 * Shows one gameplay hint at a time in a speech bubble, with a go-to button that jumps to the
 * relevant place and a dismiss button that puts that hint type on a cooldown. Once GameManager
 * signals initialization, FixedUpdate drives everything. Every `timer` seconds it reruns
 * AdviceCheck, which walks the hint types in a fixed priority and shows the first one that is
 * switched on, off cooldown and currently applicable; it also takes `timer` off every cooldown.
 * Separate counters fade a visible bubble out and, after a pause, fade the next one in. Switches
 * and remaining cooldowns are saved as JSON with a UTC timestamp and, on load, reduced by the time
 * spent offline, while other code can push its own text through the static GiveAnotherAdvice,
 * which pauses this cycle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Globalization;
using TMPro;

public class AdviceManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static GiveAnotherAdvice dereferences it, so it can only be called after
    /// this component has awoken.
    /// </summary>
    public static AdviceManager Instance;

    [SerializeField]
    private GameObject parent;
    [SerializeField]
    private GameObject speechbubbleParent;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Button goToButton;
    [SerializeField]
    private Button dismissButton;
    [SerializeField]
    private TextMeshProUGUI adviceText;
    [SerializeField]
    private RectTransform speechBubbleRect;
    [SerializeField]
    private Image speechBubble;
    [SerializeField]
    private Image speechIndicator;
    [SerializeField]
    private GameObject attentiveAlien;
    [SerializeField]
    private GameObject selfabsorbedAlien;

    [SerializeField]
    private float adviceVolume = 0.35f;

    /// <summary>
    /// Interval in seconds between advice checks; the same amount is subtracted from every cooldown
    /// per check, so cooldowns effectively count down in seconds of FixedUpdate time.
    /// </summary>
    [SerializeField]
    private float timer;
    private float counter;

    /// <summary>
    /// How long a bubble stays up before FixedUpdate starts its one-second fade-out.
    /// </summary>
    [SerializeField]
    private float fadeOutTimer;
    private float fadeOutCounter;

    [SerializeField]
    private float waitTimer;
    private float waitCounter;

    /// <summary>
    /// Time spent at alpha 0 before FixedUpdate fades in the next advice.
    /// </summary>
    [SerializeField]
    private float adviceTimer;
    private float adviceCounter;
    /// <summary>
    /// True while a message from GiveAnotherAdvice is on screen; FixedUpdate then returns early, so
    /// no checks, fades or cooldown countdowns happen, and AdviceCheck will not hide the bubble.
    /// </summary>
    private bool anotherAdvice = false;

    /// <summary>
    /// Last advice type shown; the popup sound only plays when this changes, and DismissAdvice uses
    /// it to choose which cooldown to restart.
    /// </summary>
    private AdviceMethodTypes currentAdvice = AdviceMethodTypes.FeedFellie;

    // save values
    private int[] levels = new int[9];
    /// <summary>
    /// One on/off switch per advice type, indexed by the enum value; its 10 entries cover every
    /// type before ManageAdvice, which has no switch and is governed only by its cooldown.
    /// </summary>
    [HideInInspector]
    public bool[] AdviceSettings = new bool[10];
    /// <summary>
    /// Remaining seconds before each advice type may show again, indexed by the enum; zero or
    /// negative means ready.
    /// </summary>
    private float[] adviceCDs = new float[11];
    /// <summary>
    /// Full cooldown length per advice type, copied into adviceCDs when that advice is dismissed.
    /// </summary>
    private float[] CooldownSaves = new float[11];

    /// <summary>
    /// JSON shape stored under the "adviceSave" key; TimeSave is the UTC time of saving as a
    /// culture-formatted string.
    /// </summary>
    private class AdviceSave
    {
        public bool[] AdviceSettings;
        public float[] AdviceCDs;
        public string TimeSave;
    }

    private AdviceMethodTypes checkAdvice = AdviceMethodTypes.FeedFellie;

    /// <summary>
    /// Values index AdviceSettings, adviceCDs and CooldownSaves, so adding or reordering entries
    /// shifts every saved array; the order here is not the priority order used by AdviceCheck.
    /// </summary>
    enum AdviceMethodTypes
    {
        FeedFellie,
        CollectFellieProduction,
        BuildEnclosure,
        ServeCustomers,
        SummonFellie,
        FreeField,
        ProductionPossible,
        ActivateDeco,
        CollectDeco,
        LevelFellie,
        ManageAdvice
    }

    /// <summary>
    /// Static so other code can read it; CheckAdviceSettings sets it false when every switch is
    /// off, and FixedUpdate then keeps the advice root hidden.
    /// </summary>
    public static bool adviceNeeded = true;

    private bool languageLoaded;
    /// <summary>
    /// Stays false until GameManager.OnInitialized reaches GetReady, so FixedUpdate does nothing
    /// before level data is read.
    /// </summary>
    private bool ready;

    /// <summary>
    /// Only assigned by StartFadeOutRoutine.
    /// </summary>
    private Coroutine fadeRoutine;
    private Coroutine anotherAdviceRoutine;
    private float anotherAdviceTime;

    /// <summary>
    /// Registers with the game's save, load and initialization events and seeds the timers so the
    /// first advice waits a full fadeOutTimer and adviceTimer.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        GenerateCooldownSaves();
        // Removing before adding keeps each handler registered once even if Awake runs again for a
        // new instance.
        GameManager.OnSave -= SaveSettings;
        GameManager.OnSave += SaveSettings;
        GameManager.OnLoad -= LoadSettings;
        GameManager.OnLoad += LoadSettings;
        GameManager.OnInitialized -= GetReady;
        GameManager.OnInitialized += GetReady;

        fadeOutCounter = fadeOutTimer;
        adviceCounter = adviceTimer;

        // The dismiss button is rewired by GiveAnotherAdvice and restored later, so it starts from
        // a known single listener here.
        dismissButton.onClick.RemoveAllListeners();
        dismissButton.onClick.AddListener(DismissAdvice);
    }

    /// <summary>
    /// Unhooks the static GameManager events so they do not keep calling into a disabled component.
    /// </summary>
    private void OnDisable()
    {
        GameManager.OnSave -= SaveSettings;
        GameManager.OnLoad -= LoadSettings;
        GameManager.OnInitialized -= GetReady;
    }

    /// <summary>
    /// Shows externally supplied text for adviceTime seconds, with the go-to button hidden and
    /// dismiss switched to GetAdvice so a tap goes straight back to normal advice.
    /// </summary>
    public static void GiveAnotherAdvice(string translatedAdvice, float adviceTime)
    {
        Instance.speechbubbleParent.SetActive(true);
        // StopFading stops every coroutine on this component, including any earlier message timer,
        // before the new one starts.
        Instance.StopFading();
        Instance.anotherAdviceRoutine = null;
        Instance.goToButton.interactable = true;
        Instance.dismissButton.interactable = true;
        Instance.dismissButton.onClick.RemoveAllListeners();
        Instance.dismissButton.onClick.AddListener(delegate { Instance.GetAdvice(); });
        Instance.goToButton.gameObject.SetActive(false);
        Instance.SetTextAndBubbleSize(Instance.adviceText, translatedAdvice);
        Instance.anotherAdvice = true;
        // Forced fully visible at once instead of fading in, since FixedUpdate's fade logic is
        // paused while anotherAdvice is set.
        Instance.canvasGroup.alpha = 1;

        if (Instance.anotherAdviceRoutine == null)
        {
            Instance.anotherAdviceRoutine = Instance.StartCoroutine(Instance.GiveAnotherAdvice(adviceTime));
        }
        else
        {
            Instance.StopCoroutine(Instance.anotherAdviceRoutine);
            Instance.anotherAdviceRoutine = Instance.StartCoroutine(Instance.GiveAnotherAdvice(adviceTime));
        }
    }

    /// <summary>
    /// Times an external message; after timeToResume seconds it clears anotherAdvice and zeroes
    /// counter so the next FixedUpdate runs AdviceCheck straight away.
    /// </summary>
    private IEnumerator GiveAnotherAdvice(float timeToResume)
    {
        SoundManager.PlayUISound("popup_advice", adviceVolume);

        yield return new WaitForSeconds(timeToResume);

        anotherAdvice = false;
        fadeOutCounter = fadeOutTimer;
        counter = 0;

        // For this extra 0.1 s the dismiss button still calls GetAdvice before normal wiring is
        // restored.
        yield return new WaitForSeconds(0.1f);

        dismissButton.onClick.RemoveAllListeners();
        dismissButton.onClick.AddListener(delegate { Instance.DismissAdvice(); });
        goToButton.gameObject.SetActive(true);

        anotherAdviceRoutine = null;
    }

    /// <summary>
    /// Runs on GameManager.OnInitialized; enclosure level limits are read here because
    /// IsEnclosureBuyable depends on them.
    /// </summary>
    private void GetReady()
    {
        ready = true;
        GetLevelRestrictions();
    }

    /// <summary>
    /// Zero cooldowns make every advice type eligible on the first check of a fresh game.
    /// </summary>
    private void GenerateCooldownArray()
    {
        for (int i = 0; i < adviceCDs.Length; i++)
        {
            adviceCDs[i] = 0;
        }
    }

    /// <summary>
    /// Default for a game with no save: every advice type switched on.
    /// </summary>
    private void SetAdviceSettings()
    {
        for (int i = 0; i < AdviceSettings.Length; i++)
        {
            AdviceSettings[i] = true;
        }
    }
    /// <summary>
    /// Durations are in seconds and match the enum order, e.g. index 3 is 60 * 60 = 3600 s, or one
    /// hour, and index 10 is 172800 s, or two days.
    /// </summary>
    private void GenerateCooldownSaves()
    {
        // fellie feed CD
        CooldownSaves[0] = 5;
        // fellie product task CD
        CooldownSaves[1] = 5;
        // enclosure build CD
        CooldownSaves[2] = 24 * 3600;
        // customer CD
        CooldownSaves[3] = 60 * 60;
        // fellie summon CD
        CooldownSaves[4] = 6 * 3600;
        // empty field CD
        CooldownSaves[5] = 5;
        // field can produce CD
        CooldownSaves[6] = 5;
        // deco can be activated CD
        CooldownSaves[7] = 5;
        // deco can be collected CD
        CooldownSaves[8] = 5;
        // fellie level CD
        CooldownSaves[9] = 5;
        // settings advice CD
        CooldownSaves[10] = 2 * 24 * 3600;
    }

    /// <summary>
    /// Stores references to the live arrays together with the current UTC time, which LoadSettings
    /// later uses to work out offline time.
    /// </summary>
    private void SaveSettings()
    {
        AdviceSave save = new AdviceSave()
        {
            AdviceSettings = AdviceSettings,
            AdviceCDs = adviceCDs,
            TimeSave = System.DateTime.UtcNow.ToString()
        };

        SaveManager.Module.Set<string>("adviceSave", JsonConvert.SerializeObject(save));
    }

    /// <summary>
    /// Restores switches and cooldowns from the save, or falls back to all-on with zero cooldowns
    /// when no save exists.
    /// </summary>
    private void LoadSettings()
    {
        if (SaveManager.Module.Get<string>("adviceSave") != null)
        {
            AdviceSave load = JsonConvert.DeserializeObject<AdviceSave>(SaveManager.Module.Get<string>("adviceSave"));

            // The loaded arrays replace the fields wholesale, so their lengths come from the save
            // data.
            AdviceSettings = load.AdviceSettings;
            adviceCDs = load.AdviceCDs;

            System.DateTime timeSave;
            // TimeSave is in the culture of the device at saving. If neither the current nor the
            // invariant culture reads it, no offline time is taken off the cooldowns.
            if (!System.DateTime.TryParse(load.TimeSave, out timeSave)
                && !System.DateTime.TryParse(load.TimeSave, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeSave))
            {
                timeSave = System.DateTime.UtcNow;
            }
            // The parsed time is compared with DateTime.UtcNow, which only matches because
            // TimeSave was written from UtcNow.
            CalculateOfflineChanges(timeSave);

            // Recomputes adviceNeeded so a save with every switch off keeps the advice hidden.
            CheckAdviceSettings();
        }
        else
        {
            SetAdviceSettings();
            GenerateCooldownArray();
        }
    }

    /// <summary>
    /// Sets adviceNeeded to true if at least one switch is on; with all ten off, FixedUpdate hides
    /// the advice root.
    /// </summary>
    public void CheckAdviceSettings()
    {
        // check if any advice setting is on
        int count = 0;

        for (int i = 0; i < AdviceSettings.Length; i++)
        {
            if (AdviceSettings[i])
            {
                count++;
            }
        }

        if (count > 0)
        {
            adviceNeeded = true;
        }
        else
        {
            adviceNeeded = false;
        }
    }

    /// <summary>
    /// Takes the real time elapsed since saving off every cooldown, clamped at zero; e.g. a 3600 s
    /// customer cooldown after 1000 s offline becomes 2600, and after 5000 s offline becomes 0.
    /// </summary>
    private void CalculateOfflineChanges(System.DateTime lastOnlineTime)
    {
        System.TimeSpan cooldownPassed = System.DateTime.UtcNow.Subtract(lastOnlineTime);
        for (int i = 0; i < adviceCDs.Length; i++)
        {
            adviceCDs[i] -= (float)cooldownPassed.TotalSeconds;
            if (adviceCDs[i] < 0)
            {
                adviceCDs[i] = 0;
            }
        }
    }

    /// <summary>
    /// Runs three timers on the fixed step: the advice check and cooldown tick, the fade-out of a
    /// visible bubble, and the delay before fading in the next one.
    /// </summary>
    void FixedUpdate()
    {
        if (!ready)
        {
            return;
        }

        // An external message stays on screen even when a window opens, because this return comes
        // before the window check that would hide the root.
        if (anotherAdvice)
        {
            return;
        }

        // Hiding the root does not pause the timers below, because of the early return.
        if (!adviceNeeded || TutorialManager.tutorialRunning || WindowManager.IsAnyWindowOpen())
        {
            parent.SetActive(false);
            return;
        }
        else
        {
            parent.SetActive(true);
        }

        // this timer checks every in game second for new advice and builds a queue
        counter -= Time.fixedDeltaTime;
        if (counter <= 0)
        {
            counter = timer;

            AdviceCheck();
            // Cooldowns are not clamped here and may go negative, which still counts as ready.
            CountDownCoolDowns();
        }

        // this timer fades out a visible advice
        fadeOutCounter -= Time.fixedDeltaTime;
        // Only starts a fade while something is visible; fadeOutCounter is reset so the same
        // bubble is not faded twice.
        if (canvasGroup.alpha != 0 && fadeOutCounter <= 0)
        {
            fadeOutCounter = fadeOutTimer;
            StartCoroutine(FadeOutRoutine(1));
        }

        // this timer shows a new advice once the old one has faded out
        if (canvasGroup.alpha == 0)
        {
            // Counts only while the bubble is fully transparent, so the next advice waits
            // adviceTimer after the fade-out ends.
            adviceCounter -= Time.fixedDeltaTime;
            if (adviceCounter < 0)
            {
                fadeOutCounter = fadeOutTimer;
                adviceCounter = adviceTimer;
                GetAdvice();
            }
        }
    }

    /// <summary>
    /// Brings advice back: either ends a running external message and restores the normal button
    /// wiring, or fades the bubble in over 0.5 s, then picks the advice to show.
    /// </summary>
    public void GetAdvice()
    {
        // Ends an external message at once, doing the same cleanup the message coroutine would
        // have done after its wait.
        if (anotherAdviceRoutine != null)
        {
            StopCoroutine(anotherAdviceRoutine);
            anotherAdviceRoutine = null;

            anotherAdvice = false;
            fadeOutCounter = fadeOutTimer;
            counter = 0;

            dismissButton.onClick.RemoveAllListeners();
            dismissButton.onClick.AddListener(delegate { Instance.DismissAdvice(); });
            goToButton.gameObject.SetActive(true);
        }
        else
        {
            StopFading();
            StartCoroutine(FadeInRoutine(0.5f));
        }

        // Runs after the fade starts so the bubble's text and go-to target are set for what is
        // being faded in.
        AdviceCheck();
    }

    /// <summary>
    /// Resets the visible time and stops all coroutines on this component, including fades, the
    /// external message timer and delayed go-to actions.
    /// </summary>
    public void StopFading()
    {
        fadeOutCounter = fadeOutTimer;
        StopAllCoroutines();
    }

    public void HideAdvice()
    {
        speechbubbleParent.SetActive(false);
    }

    /// <summary>
    /// Walks the advice types in fixed priority and, for the first one that is switched on, off
    /// cooldown and applicable right now, shows its text and wires the go-to button; otherwise it
    /// hides the bubble.
    /// </summary>
    private void AdviceCheck()
    {
        //check for building state for advices
        if (BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active)
        {
            // While BuildingManager is in its active state, no advice is shown and the go-to
            // wiring is left untouched.
            speechbubbleParent.SetActive(false);
            return;
        }

        // StopFading is added first, and UnityEvent calls listeners in the order added, so a click
        // stops coroutines before the advice's own listener starts DelayedFirstSelectedAssignment
        // or DelayedFellieShowLevel; in the reverse order those would be killed at once.
        goToButton.onClick.RemoveAllListeners();
        goToButton.onClick.AddListener(StopFading);

        //start by checking for the most important advices, then check for the next until any advice fits or none is left
        if (AdviceSettings[(int)AdviceMethodTypes.SummonFellie] && (adviceCDs[(int)AdviceMethodTypes.SummonFellie] <= 0))
        {
            // The index returned by the check is captured by the click delegate, so the go-to
            // action targets the enclosure found at check time.
            int fellieIndex;

            if (FellieManager.CheckForSummonableFellie(out fellieIndex))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.SummonFellie)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.SummonFellie;
                }

                // open speech bubble
                speechbubbleParent.SetActive(true);

                // setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_summon_fellie"));

                // activating the portal of the enclosure
                goToButton.onClick.AddListener(delegate { FellieManager.FellieEnclosures[fellieIndex].Portal.ActivatePortal(true); });

                // Each matching branch returns, so only the highest-priority advice is shown; the
                // order is summon, feed, collect, level, build, customers, free field, production,
                // activate deco, collect deco, then manage.
                return;
            }
        }

        // Same pattern as summoning: switch on, cooldown at or below zero, and a fellie reported
        // by FellieManager.
        if (AdviceSettings[(int)AdviceMethodTypes.FeedFellie] && (adviceCDs[(int)AdviceMethodTypes.FeedFellie] <= 0))
        {
            int fellieIndex;

            if (FellieManager.CheckForFeedableFellie(out fellieIndex))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.FeedFellie)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.FeedFellie;
                }

                // open speech bubble
                speechbubbleParent.SetActive(true);

                // setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_feed_fellie"));

                // opening the enclosure
                goToButton.onClick.AddListener(delegate { FellieManager.ActivateEnclosure(fellieIndex, true); });

                return;
            }
        }

        if (AdviceSettings[(int)AdviceMethodTypes.CollectFellieProduction] && (adviceCDs[(int)AdviceMethodTypes.CollectFellieProduction] <= 0))
        {
            int fellieIndex;

            if (FellieManager.CheckForFinishedFellie(out fellieIndex))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.CollectFellieProduction)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.CollectFellieProduction;
                }

                // open speech bubble
                speechbubbleParent.SetActive(true);

                // setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_collect_fellie"));

                // opening the enclosure
                goToButton.onClick.AddListener(delegate { FellieManager.ActivateEnclosure(fellieIndex, true); });

                return;
            }
        }

        if (AdviceSettings[(int)AdviceMethodTypes.LevelFellie] && (adviceCDs[(int)AdviceMethodTypes.LevelFellie] <= 0))
        {
            int fellieIndex;

            if (FellieManager.CheckForLevelableFellie(out fellieIndex))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.LevelFellie)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.LevelFellie;
                }

                // open speech bubble
                speechbubbleParent.SetActive(true);

                // setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_level_fellie"));

                // opening the enclosure and showing the level info
                goToButton.onClick.AddListener(delegate { FellieManager.ActivateEnclosure(fellieIndex, true); });
                // Opens the enclosure and then waits, via DelayedFellieShowLevel, for its window
                // before opening the level info.
                goToButton.onClick.AddListener(delegate { StartCoroutine(DelayedFellieShowLevel()); });

                return;
            }
        }

        // Suggests buying the first affordable, unbuilt enclosure the player's level allows;
        // shopIndex is its position among buildings 9 to 17.
        if (AdviceSettings[(int)AdviceMethodTypes.BuildEnclosure] && (adviceCDs[(int)AdviceMethodTypes.BuildEnclosure] <= 0))
        {
            int shopIndex;

            if (IsEnclosureBuyable(out shopIndex))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.BuildEnclosure)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.BuildEnclosure;
                }

                //open speech bubble
                speechbubbleParent.SetActive(true);

                //setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_build_enclosure"));


                // moving shop to the correct page
                goToButton.onClick.AddListener(delegate { StartCoroutine(DelayedFirstSelectedAssignment(shopIndex)); });

                return;
            }
        }

        // The customer object found here is captured and passed to ZoomToCustomer on click.
        if (AdviceSettings[(int)AdviceMethodTypes.ServeCustomers] && (adviceCDs[(int)AdviceMethodTypes.ServeCustomers] <= 0))
        {
            Customer serviceableCustomer;

            if (CustomerManager.Instance.IsCustomerServicable(out serviceableCustomer))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.ServeCustomers)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.ServeCustomers;
                }

                //open speech bubble
                speechbubbleParent.SetActive(true);

                //setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_serve_customer"));


                //zoom to customer
                goToButton.onClick.AddListener(delegate { ZoomToCustomer(serviceableCustomer); });

                return;
            }
        }

        // The camera target is the field's position raised 150 units on the y axis.
        if (AdviceSettings[(int)AdviceMethodTypes.FreeField] && (adviceCDs[(int)AdviceMethodTypes.FreeField] <= 0))
        {
            Vector3 vector;
            if (BuildingManager.IsThereANonProducingField(out vector))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.FreeField)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.FreeField;
                }

                //open speech bubble
                speechbubbleParent.SetActive(true);

                //setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_empty_field"));


                //zoom to building
                goToButton.onClick.AddListener(delegate { BuildingManager.Instance.ZoomToFoodProductionBuildingNonMouse(vector + new Vector3(0, 150, 0)); });

                // The same zoom with the same 150-unit lift is used for idle production buildings
                // below.
                return;
            }
        }

        if (AdviceSettings[(int)AdviceMethodTypes.ProductionPossible] && (adviceCDs[(int)AdviceMethodTypes.ProductionPossible] <= 0))
        {
            Vector3 vector;
            if (BuildingManager.IsThereANonProducingBuilding(out vector))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.ProductionPossible)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.ProductionPossible;
                }

                //open speech bubble
                speechbubbleParent.SetActive(true);

                //setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_production_start"));


                //zoom to building
                goToButton.onClick.AddListener(delegate { BuildingManager.Instance.ZoomToFoodProductionBuildingNonMouse(vector + new Vector3(0, 150, 0)); });

                return;
            }
        }

        // Deco advice zooms to the reported position without an offset.
        if (AdviceSettings[(int)AdviceMethodTypes.ActivateDeco] && (adviceCDs[(int)AdviceMethodTypes.ActivateDeco] <= 0))
        {
            Vector3 vector;
            if (DecoManager.IsADecoActivatable(out vector))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.ActivateDeco)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.ActivateDeco;
                }

                //open speech bubble
                speechbubbleParent.SetActive(true);

                //setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_deco_activate"));


                //zoom to building
                goToButton.onClick.AddListener(delegate { BuildingManager.Instance.ZoomToNewBuilding(vector); });

                return;
            }
        }

        if (AdviceSettings[(int)AdviceMethodTypes.CollectDeco] && (adviceCDs[(int)AdviceMethodTypes.CollectDeco] <= 0))
        {
            Vector3 vector;
            if (DecoManager.IsADecoCollectable(out vector))
            {
                // audio
                if (currentAdvice != AdviceMethodTypes.CollectDeco)
                {
                    SoundManager.PlayUISound("popup_advice", adviceVolume);
                    currentAdvice = AdviceMethodTypes.CollectDeco;
                }

                //open speech bubble
                speechbubbleParent.SetActive(true);

                //setting the correct text
                SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_deco_collect"));


                //zoom to building
                goToButton.onClick.AddListener(delegate { BuildingManager.Instance.ZoomToNewBuilding(vector); });

                return;
            }
        }

        // The last fallback: no switch is checked, only its two-day cooldown, so it shows whenever
        // nothing else applies and that cooldown has run out.
        if ((adviceCDs[(int)AdviceMethodTypes.ManageAdvice] <= 0))
        {
            // audio
            if (currentAdvice != AdviceMethodTypes.ManageAdvice)
            {
                SoundManager.PlayUISound("popup_advice", adviceVolume);
                currentAdvice = AdviceMethodTypes.ManageAdvice;
            }

            //open speech bubble
            speechbubbleParent.SetActive(true);

            //setting the correct text
            SetTextAndBubbleSize(adviceText, TranslationManager.GetTranslation("advice_manage_advices"));


            //open the advice settings
            goToButton.onClick.AddListener(delegate { GUISettingsWindow window = WindowManager.OpenWindow<GUISettingsWindow>(true, false, true, false, false, true); window.SetWindow(2); });
            // Clicking go-to also dismisses, which restarts this advice's cooldown as
            // currentAdvice is ManageAdvice.
            goToButton.onClick.AddListener(delegate { DismissAdvice(); });

            return;
        }

        // Nothing matched; the bubble is hidden unless an external message is using it.
        if (!anotherAdvice)
        {
            speechbubbleParent.SetActive(false);
        }
    }

    /// <summary>
    /// Stops every coroutine on this component before starting the fade, keeping its handle in
    /// fadeRoutine.
    /// </summary>
    private void StartFadeOutRoutine(float duration)
    {
        StopAllCoroutines();
        fadeRoutine = StartCoroutine(FadeOutRoutine(duration));
    }

    /// <summary>
    /// Lowers alpha from 1 to 0 over fadeDuration real-frame seconds, then shows the self-absorbed
    /// alien and disables both buttons.
    /// </summary>
    private IEnumerator FadeOutRoutine(float fadeDuration)
    {
        float durationReference = fadeDuration;

        while (fadeDuration > 0)
        {
            fadeDuration -= Time.deltaTime;

            // t is the remaining fraction, e.g. with a 1 s fade and 0.25 s gone, alpha is 0.75;
            // Lerp clamps t, so the last step lands exactly on 0, which FixedUpdate tests for.
            canvasGroup.alpha = Mathf.Lerp(0, 1, fadeDuration / durationReference);

            yield return new WaitForEndOfFrame();
        }

        // Buttons stay disabled until FadeInRoutine or GiveAnotherAdvice enables them again.
        attentiveAlien.SetActive(false);
        selfabsorbedAlien.SetActive(true);
        goToButton.interactable = false;
        dismissButton.interactable = false;
    }

    /// <summary>
    /// Shows the attentive alien at once, then raises alpha from 0 to 1 over fadeDuration and
    /// re-enables the buttons.
    /// </summary>
    private IEnumerator FadeInRoutine(float fadeDuration)
    {
        float durationReference = fadeDuration;

        selfabsorbedAlien.SetActive(false);
        attentiveAlien.SetActive(true);

        while (fadeDuration > 0)
        {
            fadeDuration -= Time.deltaTime;

            // Reversed endpoints make alpha rise, e.g. with a 0.5 s fade and 0.1 s gone, t is 0.8
            // and alpha is 0.2.
            canvasGroup.alpha = Mathf.Lerp(1, 0, fadeDuration / durationReference);

            yield return new WaitForEndOfFrame();
        }

        goToButton.interactable = true;
        dismissButton.interactable = true;
    }

    /// <summary>
    /// Called once per `timer` interval, so subtracting `timer` matches the time that has passed.
    /// </summary>
    private void CountDownCoolDowns()
    {
        for (int i = 0; i < adviceCDs.Length; i++)
        {
            adviceCDs[i] -= timer;
        }
    }

    /// <summary>
    /// Opens the settings window on the same page the ManageAdvice go-to button uses.
    /// </summary>
    public void OpenSettingsWindow()
    {
        GUISettingsWindow window = WindowManager.OpenWindow<GUISettingsWindow>(true, false, true, false, false, true);
        window.SetWindow(2);
    }

    /// <summary>
    /// Restarts the full cooldown of the advice last shown, e.g. 3600 s for customers, then
    /// immediately shows the next eligible advice or hides the bubble.
    /// </summary>
    public void DismissAdvice()
    {
        adviceCDs[(int)currentAdvice] = CooldownSaves[(int)currentAdvice];

        AdviceCheck();
    }

    /// <summary>
    /// Opens the shop, waits a frame, then scrolls it to the enclosure entry; a null window just
    /// ends the routine.
    /// </summary>
    private IEnumerator DelayedFirstSelectedAssignment(int shopIndex)
    {
        GUIShopWindow window = WindowManager.OpenMenu<GUIShopWindow>(true, false);
        yield return new WaitForEndOfFrame();

        if (window == null)
        {
            yield break;
        }

        window.ScrollToPosition(shopIndex);
    }

    /// <summary>
    /// Polls once per frame until the enclosure window is open, so it works after ActivateEnclosure
    /// however long opening takes; StopFading would end the wait early.
    /// </summary>
    private IEnumerator DelayedFellieShowLevel()
    {
        while (!WindowManager.IsWindowOpen<GUIFellieEnclosure>())
        {
            yield return new WaitForEndOfFrame();
        }
            
        WindowManager.GetActiveWindow<GUIFellieEnclosure>().infoButton.OnButtonClick(true);
    }

    /// <summary>
    /// Stores the current camera position, moves over one second to the "CamTransform" child of the
    /// customer's alien, and opens the customer window for that customer.
    /// </summary>
    private void ZoomToCustomer(Customer customer)
    {
        CameraManager.StorePosition();

        Transform camTransform = customer.ReferenceAlien.transform.Find("CamTransform");

        CameraManager.MoveToPoint(camTransform.position, camTransform.rotation, 1);

        GUICustomerWindow window = WindowManager.OpenWindow<GUICustomerWindow>(true, false, true, true, false, true);

        window.SetCustomerWindow(customer);
    }

    /// <summary>
    /// Caches the first MINIMUM_LEVEL entry of buildings 9 to 17, so levels[i] belongs to building
    /// 9 + i.
    /// </summary>
    private void GetLevelRestrictions()
    {
        for (int i = 0; i < levels.Length; i++)
        {
            levels[i] = ConfigManager.GetBuilding(9 + i).MINIMUM_LEVEL[0];
        }
    }

    /// <summary>
    /// Returns the first i from 0 to 8 whose enclosure the player's level allows, is not yet built
    /// and costs no more than the player's money; e.g. with building 9 already owned and building
    /// 10 unlocked and affordable, shopIndex is 1, and it is -1 when none qualify.
    /// </summary>
    private bool IsEnclosureBuyable(out int shopIndex)
    {
        int currPlayerLevel = PlayerManager.Level;

        for (int i = 0; i < 9; i++)
        {
            if ((currPlayerLevel >= levels[i]) && (BuildingManager.Instance.GetSpecificBuildingAmount(9+i) == 0) && ( ConfigManager.GetBuilding(9 + i).PRICE_MONEY <= PlayerManager.Money ))
            {
                shopIndex = i;
                return true;
            }
        }

        shopIndex = -1;
        return false;
    }

    /// <summary>
    /// Breaks the text into lines of roughly equal width, then sizes the text box and the bubble
    /// around it.
    /// </summary>
    private void SetTextAndBubbleSize(TextMeshProUGUI textObject, string text)
    {
        parent.SetActive(true);
        //count the amount of characters
        int maxAmountOfChars = 0;
        // Target line length is a quarter of the text above 90 characters, a third above 60 and
        // half otherwise, e.g. 100 gives 25, 70 gives 23 and 40 gives 20.
        int textLength = text.Length;


        //divide the amount of characters by 2, 3 or 4, depending on how many characters there are in total (short texts by 2, longer ones by 3 or 4)
        if (textLength > 90)
        {
            maxAmountOfChars = textLength / 4;
        }
        else if (textLength > 60)
        {
            maxAmountOfChars = textLength / 3;
        }
        else
        {
            maxAmountOfChars = textLength / 2;
        }


        //if there are no linebreaks yet, start at the beginning of the text
        int firstLinebreakIndex = text.IndexOf("\r\n", 0);
        // Scanning starts one target length past the first "\r\n" when there is one, so the text
        // before that existing break is not split again.
        if (firstLinebreakIndex == -1)
        {
            firstLinebreakIndex = 0;
        }


        // Counts characters scanned without finding whitespace; it is only reset on a back-off,
        // not when a break is made.
        int withoutLinebreakCounter = 0;
        // Number of back-offs in this call; more than five ends the line breaking.
        int recentLinebreakID = 0;
        //start with the index of the linebreaks + the amount of characters, since the first sentence doesn't need linebreaks (but might have one for structure, which is why we can't start at the very beginning of the string)
        for (int i = firstLinebreakIndex + maxAmountOfChars; i < text.Length; i += maxAmountOfChars)
        {

            //check every character after i, start breaking the line at the next available space
            for (int n = 0; n < (text.Length - i); n++)
            {
                withoutLinebreakCounter++;

                if (char.IsWhiteSpace(text[i + n]))
                {
                    //add a linebreak at there
                    text = text.Insert(i + n, "\n");
                    //if there is still a ' ' after the linebreak, remove the ' '
                    if (text.Length > (i + n + 1))
                    {
                        // The inserted "\n" pushed the whitespace one place right, so removing
                        // that character replaces the space with the line break and keeps the
                        // length unchanged.
                        text = text.Remove(i + n + 1, 1);
                    }

                    break;
                }

                //if 2/3 of the characters have been checked and there is no space, reduce the whole range instead of just one character
                if (withoutLinebreakCounter > (maxAmountOfChars * 2) / 3)
                {
                    //reduce the value by half to stop before it reaches the last linebreak
                    if (i - (maxAmountOfChars / 2) > 0)
                    {
                        // After scanning past two thirds of a line with no whitespace, the start
                        // moves back by half a line, e.g. 12 characters for a target of 25,
                        // provided it stays above zero, and scanning begins again from there.
                        i -= maxAmountOfChars / 2;
                        //restart the n adding for the new starting point for the fors
                        n = 0;
                    }
                    //reset the counter for the new i
                    withoutLinebreakCounter = 0;

                    //count the skips
                    recentLinebreakID++;
                }
            }

            //if there have been more than 5 skips, stop adding linebreaks
            if (recentLinebreakID > 5)
            {
                // This limit stops the loop on long runs without whitespace, where repeated
                // back-offs could keep revisiting the same part of the text.
                break;
            }
        }


        //set the text to the max possible to get the max possible width
        textObject.text = text;
        //get how many lines are needed
        Vector2 preferredValues = textObject.GetPreferredValues(text);
        //set the size to the needed lines
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredValues.x);
        // The text box takes the exact preferred width and height of the wrapped text, so the
        // bubble measurements below follow the lines just inserted.
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredValues.y);
        //also set the position of the text
        textObject.transform.localPosition = new Vector3(0, 5, 0);
        //set the size of the bubble to the right width and height based on the text size
        speechBubbleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, -(preferredValues.x * 1.55f), (preferredValues.x * 1.45f));

        // The bubble is sized from the text: for a preferred size of 200 by 60, its left edge sits
        // 310 units past the parent's left edge with width 290, and its top sits 15 units above
        // the parent's top with height 99.
        speechBubbleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -preferredValues.y * 0.25f, (preferredValues.y * 1.65f));
    }
}
