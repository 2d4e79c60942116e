/*
 * Tracks each placed decoration's production through four lists (activatable, running, finished
 * and broken) and moves entries between them as players click pins, timers expire and repairs are
 * bought. Every move rebuilds the pin's look and its main button listener, so the listener always
 * matches the list the production sits in. Update counts running timers down by frame time, and
 * OnApplicationFocus subtracts the time spent unfocused. Finished output can be collected only
 * while the customer manager reports free parking space. Whenever that changes, all finished pins
 * are re-bound or stripped. The lists are saved as one JSON dictionary and rebuilt once buildings
 * have loaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using static ConfigSchemes;

using Random = UnityEngine.Random;

public class DecoManager : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake; every static accessor below reads through it, so none may be called
    /// before this component has woken.
    /// </summary>
    public static DecoManager Instance;

    /// <summary>
    /// Refreshed from CustomerManager.ParkingSpaceAvailable each time a finished pin is set up or
    /// re-checked, so it holds the most recent reading rather than a live value.
    /// </summary>
    public static bool EnoughParkingSpace;
    /// <summary>
    /// Set by OpenFastForwardPopUp and read by SetFinishedState to close the premium pay window
    /// when a production completes.
    /// </summary>
    public static bool FastForwardPopUpOpen;

    /// <summary>
    /// A production moves between these four lists as its state changes; SaveProductions
    /// concatenates them in this order.
    /// </summary>
    private List<BasicProduction> activatableProductions;
    private List<BasicProduction> runningProductions;
    private List<BasicProduction> finishedProductions;
    private List<BasicProduction> brokenProductions;

    /// <summary>
    /// Scratch buffer for CountDownProductions: finished entries are gathered here and moved
    /// afterwards, because removing from runningProductions inside its own index loop would skip
    /// the element that slides into the freed slot.
    /// </summary>
    private List<BasicProduction> toRemove;

    /// <summary>
    /// Makes the first OnApplicationFocus call a no-op, so no background time is subtracted before
    /// a real focus loss has been recorded.
    /// </summary>
    private bool freshStart = true;
    private DateTime toBackgroundTime;

    /// <summary>
    /// Subscribed to BuildingManager.OnBuildingsLoaded, because CheckProductions looks each
    /// building up by its unique ID and needs it to exist.
    /// </summary>
    void LoadProductions() {

        if (SaveManager.Module.Get<string>("decoProductions") != null) {
            Dictionary<int, BasicProduction> loadedSaveData = JsonConvert.DeserializeObject<Dictionary<int, BasicProduction>>(SaveManager.Module.Get<string>("decoProductions"));

            // Keys are expected to be 0..Count-1, as SaveProductions writes them; for keys {0, 1,
            // 3}, i runs 0 to 2, key 2 is skipped by TryGetValue and key 3 is never reached.
            for (int i = 0; i < loadedSaveData.Count; i++) {

                BasicProduction loadedProduction = new BasicProduction();
                if (loadedSaveData.TryGetValue(i, out loadedProduction)) {
                    CheckProductions(loadedProduction);
                }
            }
        }
        // Afterwards every finished pin is re-bound to collection or stripped of listeners
        // according to current parking space, replacing the listeners CheckProductions attached to
        // finished entries.
        CheckFinishedProductions();
    }

    public static int GetRunningProductionAmount() {
        return DecoManager.Instance.runningProductions.Count;
    }

    public static bool IsADecoActivatable(out Vector3 position) {
        return GetFirstBuildingPosition(Instance.activatableProductions, out position);
    }

    public static bool IsADecoCollectable(out Vector3 position) {
        return GetFirstBuildingPosition(Instance.finishedProductions, out position);
    }

    /// <summary>
    /// Returns the first entry's building position; on an empty list it returns false with
    /// Vector3.zero.
    /// </summary>
    static bool GetFirstBuildingPosition(List<BasicProduction> productions, out Vector3 position) {
        position = productions.Count > 0 ? productions[0].ReferenceBuilding.transform.position : Vector3.zero;
        return productions.Count > 0;
    }

    /// <summary>
    /// Rebuilds the runtime links a saved production lacks, namely its building and a fresh pin,
    /// then files it into the list matching its saved state with that state's pin look and click
    /// action.
    /// </summary>
    void CheckProductions(BasicProduction productionToCheck) {

        BaseBuilding building = BuildingManager.Instance.GetUniqueBuilding(productionToCheck.ProductionBuildingID);
        productionToCheck.ReferenceBuilding = building;

        DecoPin pin = (DecoPin)PinManager.GeneratePin(productionToCheck.ReferenceBuilding.PinTransform, PinManager.PinTypes.deco);
        building.Pin = pin;
        productionToCheck.ReferencePin = pin;

        switch (productionToCheck.CurrentProductionState) {

            case BasicProduction.ProductionState.activatable:

                activatableProductions.Add(productionToCheck);

                pin.SetAsActivatable(productionToCheck.ProductionCycles);

                pin.mainButton.onClick.AddListener(delegate {
                    ActivateProduction(productionToCheck);
                });

            break;
            case BasicProduction.ProductionState.running:

                // Wall-clock time since the UTC start decides whether the timer ran out while the
                // game was closed. With ProductionTime 300 and a start 120 s ago, the counter
                // resumes at 180; with a start 400 s ago, it goes to finished.
                TimeSpan freshPassedTime = DateTime.UtcNow.Subtract(productionToCheck.StartTime);

                if (freshPassedTime.TotalSeconds < productionToCheck.ProductionTime) {

                    productionToCheck.ProductionCounter = productionToCheck.ProductionTime - freshPassedTime.TotalSeconds;

                    runningProductions.Add(productionToCheck);


                    pin.SetAsRunning();

                    pin.FastForwardButton.onClick.AddListener(delegate {
                        OpenFastForwardPopUp(productionToCheck);
                    });

                    building.GetComponent<Animator>().SetBool("active", true);

                    ActivateParticleAndOrAnimation(building);


                } else {

                    finishedProductions.Add(productionToCheck);
                    EnoughParkingSpace = CustomerManager.ParkingSpaceAvailable;

                    if (EnoughParkingSpace) {

                        pin.SetAsGetableFinished();

                        pin.mainButton.onClick.AddListener(delegate {
                            GetCustomerPoints(productionToCheck);
                        });

                    } else {

                        pin.SetAsNotGetableFinished();

                        pin.mainButton.onClick.AddListener(delegate {
                            AdviceManager.GiveAnotherAdvice(TranslationManager.GetTranslation("advice_full_customer_points"), 5f);
                        });
                    }
                }
            break;
            case BasicProduction.ProductionState.finished:

                finishedProductions.Add(productionToCheck);
                EnoughParkingSpace = CustomerManager.ParkingSpaceAvailable;

                if (EnoughParkingSpace) {

                    pin.SetAsGetableFinished();

                    pin.mainButton.onClick.AddListener(delegate {
                        GetCustomerPoints(productionToCheck);
                    });

                } else {

                    pin.SetAsNotGetableFinished();
                }
            break;
            case BasicProduction.ProductionState.broken:

                brokenProductions.Add(productionToCheck);

                // The repair price is the configured percentage of the building's money price, or
                // of its premium price when the money price is 0. For example, 25 and a money
                // price of 400 give 0.25 × 400 = 100, rounded up when passed to the popup. A
                // config value that isn't a number makes float.Parse throw.
                float repairPrice = float.Parse(ConfigManager.GetGlobalValue("deco_repair_price_percentage")) / 100;
                bool moneyOrPremium;

                if (ConfigManager.GetBuilding(productionToCheck.ReferenceBuilding.BuildingID).PRICE_MONEY != 0) {
                    moneyOrPremium = true;
                    repairPrice *= ConfigManager.GetBuilding(productionToCheck.ReferenceBuilding.BuildingID).PRICE_MONEY;
                } else {
                    moneyOrPremium = false;
                    repairPrice *= ConfigManager.GetBuilding(productionToCheck.ReferenceBuilding.BuildingID).PRICE_PREMIUM;
                }
                
                pin.SetAsBroken();

                pin.mainButton.onClick.AddListener(delegate {

                    // Price and currency are fixed when the listener is attached; the popup's
                    // confirm callback runs RepairDeco.
                    WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsNeedsRepairPopUp(delegate {
                        RepairDeco(productionToCheck);
                    }, Mathf.CeilToInt(repairPrice), productionToCheck.ReferenceBuilding.BuildingID, moneyOrPremium);
                });
            break;
            default:
                // Reached only by a state value outside the four handled ones.
                Debug.Log("should not haven been here");
            break;
        }
    }

    /// <summary>
    /// Re-applies the running look to the pin of every running production.
    /// </summary>
    public void StartFadingAgain() {

        foreach (BasicProduction runningProduction in runningProductions) {

            runningProduction.ReferencePin.SetAsRunning();
        }
    }

    /// <summary>
    /// Moves an activatable production to running. The main button listeners are cleared first, so
    /// further clicks can't activate it again while it runs.
    /// </summary>
    void ActivateProduction(BasicProduction production) {

        production.ReferencePin.mainButton.onClick.RemoveAllListeners();
        production.ReferencePin.SetAsRunning();
        SoundManager.PlayUISound("pin_out");

        // The UTC start time is what LoadProductions uses to work out elapsed time after a
        // restart.
        production.StartTime = DateTime.UtcNow;
        production.CurrentProductionState = BasicProduction.ProductionState.running;

        production.ProductionTime = ConfigManager.GetBuilding(production.ReferenceBuilding.BuildingID).CYCLE_DURATION;
        production.ProductionCounter = production.ProductionTime;
        // One cycle is used per activation. When GetCustomerPoints later finds exactly 0 left, the
        // deco becomes broken.
        production.ProductionCycles--;

        // Cleared before adding, so repeated activations of the same pin don't stack fast-forward
        // handlers.
        production.ReferencePin.FastForwardButton.onClick.RemoveAllListeners();
        production.ReferencePin.FastForwardButton.onClick.AddListener(delegate {
            OpenFastForwardPopUp(production);
        });

        activatableProductions.Remove(production);
        runningProductions.Add(production);

        if (TutorialManager.tutorialRunning) {
            TutorialManager.Instance.ProductionsToCheck.Add(production);
        }

        ActivateParticleAndOrAnimation(production.ReferenceBuilding);

        QuestManager.UpdateDecoActivationQuest();
        AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.activateDecos);
    }

    /// <summary>
    /// The first particle system is switched off and on so it restarts. The second is only switched
    /// on, since DeactivateParticleOrAnimation is what turns it off.
    /// </summary>
    public void ActivateParticleAndOrAnimation(BaseBuilding building) {

        Transform effect;
        if (( effect = building.transform.Find("Particle System")) != null) {

            effect.gameObject.SetActive(false);
            effect.gameObject.SetActive(true);
        }

        if ((effect = building.transform.Find("Particle System (1)")) != null) {

            effect.gameObject.SetActive(true);
        }

        building.GetComponent<Animator>().SetBool("active", true);

        SoundManager.PlayWorldSound(building.gameObject, "element_sparkling_01", 0f, 1f, 1f, true);
    }

    /// <summary>
    /// If the second particle child exists, only that child is switched off and the Animator's
    /// "active" flag is left set; the flag is cleared only when that child is absent.
    /// </summary>
    public void DeactivateParticleOrAnimation(BaseBuilding building) {

        Transform effect;
        if ((effect = building.transform.Find("Particle System (1)")) != null) {

            effect.gameObject.SetActive(false);
        } else {
            building.GetComponent<Animator>().SetBool("active", false);
        }
    }

    public bool IsDecoCurrentlyRunning(BaseBuilding building) {

        for (int i = 0; i < runningProductions.Count; i++) {

            if (runningProductions[i].ReferenceBuilding == building) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The config value is multiplied by 60 and used as seconds per premium unit. With a value of 5
    /// that is 300 s, so a 450 s remainder costs ceil(1.5) = 2. The all-decos price rounds the
    /// summed remainders once: 450 + 100 = 550 gives ceil(1.83) = 2.
    /// </summary>
    void OpenFastForwardPopUp(BasicProduction production) {

        float normalPrice = float.Parse(ConfigManager.GetGlobalValue("deco_fast_forward_premium"));
        normalPrice *= 60;

        int premiumAmount = Mathf.CeilToInt((float)(production.ProductionCounter / normalPrice));
        int surroundingPrice = 0;

        double counter = 0;
        for (int i = 0; i < runningProductions.Count; i++) {

            counter += runningProductions[i].ProductionCounter;
        }
        surroundingPrice = Mathf.CeilToInt((float)(counter / normalPrice));

        WindowManager.OpenWindow<PremiumPayPopUp>(true, false, true, false, false, true).SetFastForwardPopUp(production.ReferenceBuilding.BuildingID, premiumAmount, production, surroundingPrice, true);

        FastForwardPopUpOpen = true;
    }

    /// <summary>
    /// Charges with the same formula the popup displayed, then leaves 0.25 s on the counter, so the
    /// next countdowns finish it through the normal SetFinishedState path.
    /// </summary>
    public void FastForward(BasicProduction production) {

        float normalPrice = float.Parse(ConfigManager.GetGlobalValue("deco_fast_forward_premium"));
        normalPrice *= 60;
        PlayerManager.AddPremium(-Mathf.CeilToInt((float)(production.ProductionCounter / normalPrice)));
        production.ProductionCounter = 0.25;
    }

    /// <summary>
    /// Remainders are summed before each is cut to 0.25 s, and the charge is rounded once on that
    /// total; with nothing running it charges 0.
    /// </summary>
    public void FastForwardAllDecoProductions() {

        double price = 0;
        for (int i = 0; i < runningProductions.Count; i++) {

            price += runningProductions[i].ProductionCounter;
            runningProductions[i].ProductionCounter = 0.25;
        }

        float normalPrice = float.Parse(ConfigManager.GetGlobalValue("deco_fast_forward_premium"));
        normalPrice *= 60;
        PlayerManager.AddPremium(-Mathf.CeilToInt((float)price / normalPrice));
    }

    /// <summary>
    /// Keys are consecutive indices over the lists in activatable, running, finished, broken order,
    /// which is the key range LoadProductions walks.
    /// </summary>
    public void SaveProductions() {

        Dictionary<int, BasicProduction> savedProductions = new Dictionary<int, BasicProduction>();
        List<BasicProduction> allProductions = new List<BasicProduction>();
        allProductions.AddRange(activatableProductions);
        allProductions.AddRange(runningProductions);
        allProductions.AddRange(finishedProductions);
        allProductions.AddRange(brokenProductions);

        for (int i = 0; i < allProductions.Count; i++) {

            savedProductions.Add(i, allProductions[i]);
        }

        SaveManager.Module.Set<string>("decoProductions", JsonConvert.SerializeObject(savedProductions));
    }

    /// <summary>
    /// Handles a click: a raycast of up to 1000 units against the building layer toggles the pin of
    /// a clicked "Deco" between shown and hidden progress. Only running decos react, because
    /// GetBuildingRelatedPin searches the running list alone.
    /// </summary>
    void ShowProductionTime(Vector3 mousePosition) {

        Ray ray = CameraManager.GameCamera.ScreenPointToRay(mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 1000, BuildingManager.Instance.BuildingLayer)) {

            if (hit.collider.tag == "Deco") {

                DecoPin pin = GetBuildingRelatedPin(hit.collider.GetComponent<BaseBuilding>());

                if (pin != null) {
                    if (pin.showProgress) {
                        pin.SetAsHiddenRunning();
                    }
                    else {
                        pin.SetAsRunning();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null for any building without a running production.
    /// </summary>
    public DecoPin GetBuildingRelatedPin(BaseBuilding building) {

        for (int i = 0; i < runningProductions.Count; i++) {

            if (runningProductions[i].ReferenceBuilding == building) {
                return runningProductions[i].ReferencePin;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches broken, then activatable, finished and running productions. It removes the first
    /// production whose building matches and destroys its pin. Once found, the gotIt checks skip
    /// the remaining loops; with no match, nothing is destroyed.
    /// </summary>
    public void DestroyDecoPin(BaseBuilding building) {

        DecoPin referencePin = null;

        bool gotIt = false;

        for (int i = 0; i < brokenProductions.Count; i++) {
            
            if (brokenProductions[i].ReferenceBuilding == building) {
                referencePin = brokenProductions[i].ReferencePin;
                brokenProductions.RemoveAt(i);
                gotIt = true;
                break;
            }
        }

        for (int i = 0; i < activatableProductions.Count; i++) {

            if (gotIt) break;
            
            if (activatableProductions[i].ReferenceBuilding == building) {
                referencePin = activatableProductions[i].ReferencePin;
                activatableProductions.RemoveAt(i);
                gotIt = true;
                break;
            }
        }

        for (int i = 0; i < finishedProductions.Count; i++) {

            if (gotIt) break;
            
            if (finishedProductions[i].ReferenceBuilding == building) {
                referencePin = finishedProductions[i].ReferencePin;
                finishedProductions.RemoveAt(i);
                gotIt = true;
                break;
            }
        }

        for (int i = 0; i < runningProductions.Count; i++) {

            if (gotIt) break;

            if (runningProductions[i].ReferenceBuilding == building) {
                referencePin = runningProductions[i].ReferencePin;
                runningProductions.RemoveAt(i);
                gotIt = true;
                break;
            }
        }

        if (gotIt) {
            PinManager.DestroyPin(referencePin);
        }
    }

    /// <summary>
    /// Called from CountDownProductions while it still iterates runningProductions; moving the
    /// entry to finishedProductions happens afterwards, in that method.
    /// </summary>
    void SetFinishedState(BasicProduction finishedProduction) {

        finishedProduction.CurrentProductionState = BasicProduction.ProductionState.finished;


        // A production without a building only gets its state changed.
        if (finishedProduction.ReferenceBuilding != null) {

            DeactivateParticleOrAnimation(finishedProduction.ReferenceBuilding);

            EnoughParkingSpace = CustomerManager.ParkingSpaceAvailable;

            if (EnoughParkingSpace) {

                finishedProduction.ReferencePin.SetAsGetableFinished();

                finishedProduction.ReferencePin.mainButton.onClick.RemoveAllListeners();

                finishedProduction.ReferencePin.mainButton.onClick.AddListener(delegate {
                    GetCustomerPoints(finishedProduction);
                });
            } else {

                finishedProduction.ReferencePin.SetAsNotGetableFinished();

                // With no parking space the pin keeps the not-getable look and has no listener, so
                // clicks do nothing until CheckForNotGetablePoints re-binds it.
                finishedProduction.ReferencePin.mainButton.onClick.RemoveAllListeners();
            }

            BuildingManager.Instance.EnableFinishParticles(finishedProduction.ReferenceBuilding, finishedProduction.productionSlot);
        }

        if (WindowManager.IsWindowOpen<PremiumPayPopUp>() && FastForwardPopUpOpen) {
            WindowManager.GetActiveWindow<PremiumPayPopUp>().OnClickClose();
        }
    }

    /// <summary>
    /// Removing the listener first keeps a second click from collecting the same output twice.
    /// </summary>
    void GetCustomerPoints(BasicProduction production) {

        production.ReferencePin.mainButton.onClick.RemoveAllListeners();

        GameObject flyingResource = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        // The flying effect runs from the pin to the visitor counter in the top UI, carrying
        // ProducedAmount; the same amount then goes to CustomerManager.DecreaseWaitingTime.
        flyingResource.GetComponent<FlyingResources>().SetParticleEffect(production.ReferencePin.transform.position, UIMainTop.TransformVisitors.position, 3, production.ProducedAmount, true);
        finishedProductions.Remove(production);

        CustomerManager.DecreaseWaitingTime(production.ProducedAmount);

        // Cycles left decide the next state. With a maximum of 3, activations take it to 2, 1 and
        // then 0, and the collection after the third makes it broken. With a maximum of 0, the
        // first activation gives -1 and later ones count further down, so it never reaches 0 and
        // never breaks.
        if (production.ProductionCycles == 0) {

            bool moneyOrPremium;

            production.ReferencePin.SetAsBroken();
            brokenProductions.Add(production);
            production.CurrentProductionState = BasicProduction.ProductionState.broken;

            float repairPrice = float.Parse(ConfigManager.GetGlobalValue("deco_repair_price_percentage")) / 100;

            if (ConfigManager.GetBuilding(production.ReferenceBuilding.BuildingID).PRICE_MONEY != 0) {
                moneyOrPremium = true;
                repairPrice *= ConfigManager.GetBuilding(production.ReferenceBuilding.BuildingID).PRICE_MONEY;
            } else {
                moneyOrPremium = false;
                repairPrice *= ConfigManager.GetBuilding(production.ReferenceBuilding.BuildingID).PRICE_PREMIUM;
            }
            
            production.ReferencePin.mainButton.onClick.AddListener(delegate {

                WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsNeedsRepairPopUp(delegate {
                    RepairDeco(production);
                }, Mathf.CeilToInt(repairPrice), production.ReferenceBuilding.BuildingID, moneyOrPremium);
            });
        } else if (production.ProductionCycles <= -1) {
            production.ReferencePin.SetAsActivatable(production.ProductionCycles);
            activatableProductions.Add(production);
            production.CurrentProductionState = BasicProduction.ProductionState.activatable;

            production.ReferencePin.mainButton.onClick.AddListener(delegate {
                ActivateProduction(production);
            });
        } else {
                        
            production.ReferencePin.SetAsActivatable(production.ProductionCycles);
            activatableProductions.Add(production);
            production.CurrentProductionState = BasicProduction.ProductionState.activatable;

            production.ReferencePin.mainButton.onClick.AddListener(delegate {
                ActivateProduction(production);
            });
        }

        // Re-checks the remaining finished productions against the current parking space.
        CheckFinishedProductions();
    }

    void RepairDeco(BasicProduction production) {

        brokenProductions.Remove(production);
        activatableProductions.Add(production);
        production.CurrentProductionState = BasicProduction.ProductionState.activatable;

        // Repair restores the full configured cycle count and makes the deco activatable again.
        production.ProductionCycles = ConfigManager.GetBuilding(production.ReferenceBuilding.BuildingID).MAX_PRODUCTION_CYCLES;
        production.ReferencePin.SetAsActivatable(production.ProductionCycles);

        production.ReferencePin.mainButton.onClick.RemoveAllListeners();
        production.ReferencePin.mainButton.onClick.AddListener(delegate {
            ActivateProduction(production);
        });
    }

    /// <summary>
    /// Buildings flagged as broken get no production. The production is created activatable with
    /// full cycles and a timer already set to the configured duration.
    /// </summary>
    public void CreateNewProduction(BaseBuilding building) {

        if (building.Broken) return;

        ConfigSchemes.DataBuilding config = ConfigManager.GetBuilding(building.BuildingID);

        BasicProduction newProduction = new BasicProduction();

        newProduction.ProductionTime = config.CYCLE_DURATION;
        newProduction.ProductionCounter = newProduction.ProductionTime;

        newProduction.CurrentProductionState = BasicProduction.ProductionState.activatable;
        newProduction.ProducedResource = 4;
        newProduction.ProducedAmount = (short)config.SECONDS_PER_CYCLE;

        // The unique building ID is what LoadProductions passes to GetUniqueBuilding to reattach
        // the building after a restart.
        newProduction.ProductionBuildingID = building.UniqueBuildingID;
        newProduction.ProductionCycles = config.MAX_PRODUCTION_CYCLES;
        newProduction.ReferenceBuilding = building;

        activatableProductions.Add(newProduction);

        DecoPin pin = (DecoPin)PinManager.GeneratePin(building.PinTransform, PinManager.PinTypes.deco);
        building.Pin = pin;
        newProduction.ReferenceBuilding = building;
        newProduction.ReferencePin = pin;

        pin.SetAsActivatable(newProduction.ProductionCycles);

        pin.mainButton.onClick.AddListener(delegate {
            ActivateProduction(newProduction);
        });
    }

    void StartProduction(BasicProduction production) {

        activatableProductions.Remove(production);
        runningProductions.Add(production);

        production.ProductionCycles--;

        BaseBuilding building = BuildingManager.Instance.GetUniqueBuilding(production.ProductionBuildingID);
        BuildingManager.Instance.EnableDisableBuildingAnimation(building, true);

        DecoPin pin = (DecoPin)building.Pin;
    }

    /// <summary>
    /// Frame time drives all running timers, and each frame refreshes their pin countdowns.
    /// </summary>
    void Update() {

        CountDownProductions(Time.deltaTime);
    }

    void OnDisable() {
        BuildingManager.OnBuildingsLoaded -= LoadProductions;
        InputManager.Click -= ShowProductionTime;
        CustomerManager.OnFreeingParkingSpace -= CheckForNotGetablePoints;
        CustomerManager.OnFreeingParkingSpace -= UIMainTop.StartCustomerCounterCoroutine;
    }

    /// <summary>
    /// Each handler is removed before being added, so a repeated Awake does not register it twice.
    /// The lists are created here, so nothing may touch them before Awake.
    /// </summary>
    void Awake() {
        Instance = this;
        BuildingManager.OnBuildingsLoaded -= LoadProductions;
        BuildingManager.OnBuildingsLoaded += LoadProductions;
        InputManager.Click -= ShowProductionTime;
        InputManager.Click += ShowProductionTime;

        CustomerManager.OnFreeingParkingSpace -= CheckForNotGetablePoints;
        CustomerManager.OnFreeingParkingSpace += CheckForNotGetablePoints;

        CustomerManager.OnLessParkingSpace -= CheckFinishedProductions;
        CustomerManager.OnLessParkingSpace += CheckFinishedProductions;

        activatableProductions = new List<BasicProduction>();
        runningProductions = new List<BasicProduction>();
        finishedProductions = new List<BasicProduction>();
        brokenProductions = new List<BasicProduction>();

        toRemove = new List<BasicProduction>();
    }

    /// <summary>
    /// Depending on current parking space, either re-binds every finished pin to collection or
    /// strips all their listeners.
    /// </summary>
    void CheckFinishedProductions() {

        EnoughParkingSpace = CustomerManager.ParkingSpaceAvailable;

        if (EnoughParkingSpace) {
            CheckForNotGetablePoints();
        } else {
            SetAllFinishedProductionsToNotGetable();
        }
    }

    /// <summary>
    /// Losing focus records the UTC time; regaining it subtracts the elapsed span from all running
    /// timers.
    /// </summary>
    void OnApplicationFocus(bool focus) {

        if (freshStart) {
            freshStart = false;
            return;
        }

        if (!focus) {
            toBackgroundTime = DateTime.UtcNow;

        } else {
            
            SubtractBackgroundTime();
        }
    }

    void SubtractBackgroundTime() {
        // Away for 90 s with counters of 60 and 200 s, the first finishes and the second resumes
        // at 110 s.
        TimeSpan backgroundTimeSpan = DateTime.UtcNow - toBackgroundTime;
        CountDownProductions(backgroundTimeSpan.TotalSeconds);
    }

    /// <summary>
    /// The second loop calls CheckFinishedProductions once per moved entry, so finished pins are
    /// re-evaluated as soon as they join finishedProductions.
    /// </summary>
    void CountDownProductions(double toSubtract) {

        for (int i = 0; i < runningProductions.Count; i++) {

            runningProductions[i].ProductionCounter -= toSubtract;
            ShowProgressTimes(runningProductions[i]);

            if (runningProductions[i].ProductionCounter <= 0) {
                SetFinishedState(runningProductions[i]);
                toRemove.Add(runningProductions[i]);
            }
        }

        for (int i = 0; i < toRemove.Count; i++) {           

            runningProductions.Remove(toRemove[i]);
            finishedProductions.Add(toRemove[i]);
            CheckFinishedProductions();
        }
        toRemove.Clear();
    }

    /// <summary>
    /// The counter can be zero or negative on the pass that finishes a production, and it is shown
    /// as is.
    /// </summary>
    void ShowProgressTimes(BasicProduction production) {

        TimeSpan span = TimeSpan.FromSeconds(production.ProductionCounter);
        production.ReferencePin.ShowProgressTimes(span);
    }

    /// <summary>
    /// Marks every finished production as getable and re-binds its pin to GetCustomerPoints. Runs
    /// when parking space frees up or after a finished production is added while space is
    /// available.
    /// </summary>
    void CheckForNotGetablePoints() {

        for (int i = 0; i < finishedProductions.Count; i++) {

            BasicProduction production = finishedProductions[i];

            finishedProductions[i].ReferencePin.SetAsGetableFinished();
            finishedProductions[i].ReferencePin.mainButton.onClick.RemoveAllListeners();
            // The listener captures the production itself, so a click always reaches the
            // production that owns this pin, even if the list has shrunk or shifted since.
            finishedProductions[i].ReferencePin.mainButton.onClick.AddListener(delegate {
                GetCustomerPoints(production);
            });
        }
    }

    /// <summary>
    /// Strips every finished pin's listeners, so clicks do nothing until CheckForNotGetablePoints
    /// restores them.
    /// </summary>
    void SetAllFinishedProductionsToNotGetable() {

        for (int i = 0; i < finishedProductions.Count; i++) {

            finishedProductions[i].ReferencePin.SetAsNotGetableFinished();
            finishedProductions[i].ReferencePin.mainButton.onClick.RemoveAllListeners();
        }
    }
}
