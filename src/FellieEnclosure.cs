/*
 * Runs one creature enclosure: it builds or loads its data, keeps the list of live Fellie objects,
 * and switches the camera and GUI when the enclosure is clicked or activated. A newly arriving
 * fellie goes through SpawnNewFellieCoroutine, which is started once per phase and carries the
 * shown fellie across phases in tempFellie. MergeFellie and MergingComplete therefore need a
 * SpawnFellie run first. Effect objects made during a phase go into TemporaryObjects, so
 * ResetEnclosure can destroy them and still credit a spawn that was cut off before
 * FellieSpawningComplete was set. Initialize must run before other calls, since it creates
 * ActiveFellies, TemporaryObjects and Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FellieEnclosure : BaseBuilding
{
    [SerializeField]
    private Transform bottomRightPoint;
    private int currentSpawnPoint;
    [SerializeField]
    private FelliePortal felliePortal;
    [SerializeField]
    private List<Transform> greetingPoints;
    [SerializeField]
    private Transform lookFromPoint;
    [SerializeField]
    private Transform newFellieGreetingPoint;
    [SerializeField]
    private Transform newFellieSpawnPoint;
    /// <summary>
    /// These are kept as fields so the MergeFellie phase can reach both balls after creating them;
    /// each is also listed in TemporaryObjects.
    /// </summary>
    private PlasmaBall plasmaBallNewFellie;
    private PlasmaBall plasmaBallTwinFellie;
    private SpriteRenderer[] spriteObjects = new SpriteRenderer[6];
    [SerializeField]
    private Transform portalEffectRoot;
    [SerializeField]
    private List<Transform> fellieRootPosition;
    /// <summary>
    /// This is the fellie shown during a spawn. It is set in the SpawnFellie phase and read by
    /// MergeFellie and MergingComplete, which are later coroutine runs, so it must outlive a single
    /// run. For a duplicate it is a temporary copy and not a member of ActiveFellies.
    /// </summary>
    private Fellie tempFellie;
    private GameObject portalVortex;
    [SerializeField]
    private Transform topLeftPoint;
    public bool HasBeenActivated;

    /// <summary>
    /// Filled by AddFellie, kept ordered by Data.ID there, and emptied in OnDisable.
    /// </summary>
    public List<Fellie> ActiveFellies { get; set; }

    public FellieEnclosureData Data { get; set; }

    public Vector3 EnclosureBottomRightCornerPosition =>
        bottomRightPoint.position;

    public Vector3 EnclosureTopLeftCornerPosition =>
        topLeftPoint.position;

    public List<Transform> GreetingPoints =>
        greetingPoints;

    public Transform LookFromPoint =>
        lookFromPoint;

    public Transform NewFellieGreetingPoint =>
        newFellieGreetingPoint;

    public Transform NewFellieSpawnPoint =>
        newFellieSpawnPoint;

    public FelliePortal Portal =>
        felliePortal;

    public List<Transform> FellieRootPosition =>
        fellieRootPosition;

    /// <summary>
    /// Effects and temporary fellie copies made during a spawn; ResetEnclosure destroys them and
    /// clears the list.
    /// </summary>
    public List<GameObject> TemporaryObjects { get; set; }

    /// <summary>
    /// Returns true as soon as any fellie's experience reaches the total needed for its next level;
    /// for example, a level 2 fellie is checked against the level 3 entry. If no upgrade entry
    /// exists, the null-conditional gives null and the lifted comparison is false, so that fellie
    /// never counts.
    /// </summary>
    public bool IsFellieReadyToLevel()
    {
        for (int i = 0; i < ActiveFellies.Count; i++)
        {
            if (ActiveFellies[i].Data.Experience >= ConfigManager.GetFellieLevelUpgrade(ActiveFellies[i].Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Opens the enclosure view. Fellies are snapped to their root positions before the window
    /// opens, and when asked the camera is stored so DeactivateEnclosure can return to it.
    /// </summary>
    public void ActivateEnclosure(bool storeCameraTransform = true)
    {
        FellieManager.Instance.SelectedEnclosure = this;
        this.MoveFelliesToRootPosition();
        WindowManager.OpenWindow<GUIFellieEnclosure>();
        foreach (Fellie fellie in this.ActiveFellies)
        {
            fellie.SetAnimationAccordingToProductionState();
        }
        if (storeCameraTransform)
        {
            CameraManager.StorePosition();
        }
        CameraManager.MoveToPoint(this.lookFromPoint.position, this.lookFromPoint.rotation, 1f, true, 28.9f, false);
    }

    /// <summary>
    /// Opens the view like ActivateEnclosure but leaves the fellies where they are and runs one
    /// phase of the spawn sequence. CurrentFellieSpawning is set first because the phases read it.
    /// Unlike ActivateEnclosure, the camera is not stored by default.
    /// </summary>
    public void ActivateEnclosureAndSpawnFellie(FellieData fellieToSpawn, FellieSpawnSequenceState state, bool storeCameraTransform = false)
    {
        FellieManager.CurrentFellieSpawning = fellieToSpawn;
        FellieManager.Instance.SelectedEnclosure = this;
        WindowManager.OpenWindow<GUIFellieEnclosure>();
        if (storeCameraTransform)
        {
            CameraManager.StorePosition();
        }
        CameraManager.MoveToPoint(this.lookFromPoint.position, this.lookFromPoint.rotation, 1f, true, 28.9f, false);
        base.StartCoroutine(SpawnNewFellieCoroutine(state));
    }

    /// <summary>
    /// Adds a fellie unless one with the same PortalID and ID is already here. In that case the
    /// existing one gains experience and its data is returned; no new object is made.
    /// </summary>
    public FellieData AddFellie(FellieData fellieData, bool spawnHidden = false)
    {
        Fellie fellieIfExists = this.ActiveFellies.Find(obj => (obj.Data.PortalID == fellieData.PortalID) && obj.Data.ID == fellieData.ID);
        if (fellieIfExists != null)
        {
            FellieManager.FellieAddExperience(fellieIfExists);
            return fellieIfExists.Data;
        }
        // The prefab is chosen by portal; for example, PortalID 3 loads World/Fellies/Fellie_3.
        Fellie newFellie = Instantiate<Fellie>(CachedResources.Load<Fellie>("World/Fellies/Fellie_" + fellieData.PortalID.ToString()));
        this.ActiveFellies.Add(newFellie);
        newFellie.transform.parent = base.transform;
        newFellie.Initialize(this, fellieData, spawnHidden, false);
        newFellie.Data.EnclosureID = this.Data.ID;
        // fellieRootPosition is indexed by ID - 1, so ID 1 uses slot 0. IDs 3 and 4 (slots 2 and
        // 3) are placed 3 units further along z.
        if (newFellie.Data.ID - 1 == 2 || newFellie.Data.ID - 1 == 3)
        {
            newFellie.transform.position = this.fellieRootPosition[newFellie.Data.ID - 1].position + new Vector3(0f, 0f, 3f);
        }
        else
        {
            newFellie.transform.position = this.fellieRootPosition[newFellie.Data.ID - 1].position + new Vector3(0f, 0f, 0f);
        }
        // Keeps ActiveFellies ordered by ID whatever the arrival order.
        if (this.ActiveFellies.Count > 1)
        {
            this.ActiveFellies.Sort((x, y) => x.Data.ID.CompareTo(y.Data.ID));
        }
        return newFellie.Data;
    }

    /// <summary>
    /// ResetEnclosure runs first so that pending spawn bookkeeping and effects are settled before
    /// the fellies are released to wander.
    /// </summary>
    public void DeactivateEnclosure(bool resetCamera = true)
    {
        this.ResetEnclosure();
        FellieManager.LetFelliesWanderAround(null);
        if (resetCamera)
        {
            CameraManager.MoveToStoredPosition(1f, false);
        }
        PinManager.HideFelliePins();
    }

    public void Initialize(FellieEnclosureData data = null, bool loading = false)
    {
        // Removing before adding keeps a repeated Initialize from subscribing the handler twice.
        InputManager.Click -= this.OnClickEnclosure;
        InputManager.Click += this.OnClickEnclosure;
        // Data must be set before RecalculateSlotChances, which writes into Data.PortalData, and
        // before Portal.Initialize, which reads fellieEnclosure.Data.
        this.Data = this.GenerateEnclosureData(data);
        this.RecalculateSlotChances(this.Data.PortalData.SlotChances, this.BuildingID, loading);
        this.TemporaryObjects = new List<GameObject>();
        this.ActiveFellies = new List<Fellie>();
        this.portalVortex = Instantiate<GameObject>(CachedResources.Load<GameObject>("World/Fellies/Effects/PortalVortex"));
        this.portalVortex.transform.parent = this.portalEffectRoot.transform;
        this.portalVortex.transform.localPosition = Vector3.zero;
        this.portalVortex.transform.localEulerAngles = Vector3.zero;
        this.portalVortex.SetActive(true);
        this.Portal.Initialize();
    }

    /// <summary>
    /// True when any fellie other than the given one stands within 10 units of position. With a
    /// null fellie, every fellie is checked; otherwise the one that Equals the given fellie is
    /// skipped.
    /// </summary>
    public bool IsFellieNearbyPosition(Fellie fellie, Vector3 position)
    {
        foreach (Fellie other in this.ActiveFellies)
        {
            if ((fellie == null) || !fellie.Equals(other))
            {
                if (Vector3.Distance(position, other.transform.position) < 10f)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void LetFelliesWanderAround()
    {
        for (int i = 0; i < this.ActiveFellies.Count; i++)
        {
            this.ActiveFellies[i].MoveToNewRandomPos(0f);
        }
    }

    public void MoveFelliesToGreetingPosition()
    {
        for (int i = 0; i < this.ActiveFellies.Count; i++)
        {
            this.ActiveFellies[i].MoveToGreetingPos(0f);
        }
    }

    public void MoveFelliesToRootPosition()
    {
        for (int i = 0; i < this.ActiveFellies.Count; i++)
        {
            this.ActiveFellies[i].MoveToRootPos();
        }
    }

    /// <summary>
    /// Only the list is emptied; the fellie objects themselves are left in place.
    /// </summary>
    private void OnDisable()
    {
        if (this.ActiveFellies != null)
        {
            this.ActiveFellies.Clear();
        }
    }

    /// <summary>
    /// InputManager.Click is static, so the handler is removed here to stop clicks reaching a
    /// destroyed enclosure.
    /// </summary>
    private void OnDestroy()
    {
        InputManager.Click -= this.OnClickEnclosure;
    }

    /// <summary>
    /// Stopping coroutines first halts any spawn phase part-way; the rest of the method tidies up
    /// what that phase left behind.
    /// </summary>
    public void ResetEnclosure()
    {
        base.StopAllCoroutines();
        foreach (GameObject temporaryObject in this.TemporaryObjects)
        {
            UnityEngine.Object.Destroy(temporaryObject);
        }
        this.TemporaryObjects.Clear();
        // A spawn that started but never set FellieSpawningComplete has not been credited yet, so
        // it is credited here. An existing ID gains experience; otherwise the fellie is added
        // through FellieManager.
        if ((FellieManager.CurrentFellieSpawning != null) && !FellieManager.FellieSpawningComplete)
        {
            Fellie fellie = this.ActiveFellies.Find(obj => obj.Data.ID == FellieManager.CurrentFellieSpawning.ID);
            if (fellie != null)
            {
                FellieManager.FellieAddExperience(fellie);
            }
            else
            {
                FellieManager.AddFellie(FellieManager.CurrentFellieSpawning.EnclosureID, FellieManager.CurrentFellieSpawning.PortalID, FellieManager.CurrentFellieSpawning.ID, false);
            }
            FellieManager.CurrentFellieSpawning = null;
        }
        for (int i = 0; i < this.ActiveFellies.Count; i++)
        {
            // Puts every fellie back on its ID - 1 root point; for example, ID 2 goes to
            // fellieRootPosition[1].
            this.ActiveFellies[i].gameObject.transform.position = new Vector3(this.fellieRootPosition[this.ActiveFellies[i].Data.ID - 1].position.x, this.fellieRootPosition[this.ActiveFellies[i].Data.ID - 1].position.y, this.fellieRootPosition[this.ActiveFellies[i].Data.ID - 1].position.z);
            this.ActiveFellies[i].Show(Fellie.FelliMovementState.Walking, true);
        }
    }

    /// <summary>
    /// Builds fresh data only when nothing usable was loaded (no data or no PortalData); loaded
    /// data is returned as it is. BuildingID 9 to 17 map to enclosure IDs 0 to 8, so BuildingID 12
    /// gives ID 3 and PortalID 4. Any other BuildingID leaves ID at 0.
    /// </summary>
    private FellieEnclosureData GenerateEnclosureData(FellieEnclosureData data)
    {
        if ((data == null) || (data.PortalData == null))
        {
            data = new FellieEnclosureData();
            data.ProductionBuildingID = this.UniqueBuildingID;
            switch (this.BuildingID)
            {
                case 9:
                    data.ID = 0;
                    break;

                case 10:
                    data.ID = 1;
                    break;

                case 11:
                    data.ID = 2;
                    break;

                case 12:
                    data.ID = 3;
                    break;

                case 13:
                    data.ID = 4;
                    break;

                case 14:
                    data.ID = 5;
                    break;

                case 15:
                    data.ID = 6;
                    break;

                case 16:
                    data.ID = 7;
                    break;

                case 17:
                    data.ID = 8;
                    break;
            }
            // The six slot chances are the BASE_CHANCE values of slots 1 to 6 in this portal's
            // config, in slot order, and the next round starts at once.
            data.PortalData = new FelliePortalData { EnclosureID = data.ID, PortalID = data.ID + 1, SlotChances = new List<float> { ConfigManager.GetFelliePortal(data.ID + 1, 1).BASE_CHANCE, ConfigManager.GetFelliePortal(data.ID + 1, 2).BASE_CHANCE, ConfigManager.GetFelliePortal(data.ID + 1, 3).BASE_CHANCE, ConfigManager.GetFelliePortal(data.ID + 1, 4).BASE_CHANCE, ConfigManager.GetFelliePortal(data.ID + 1, 5).BASE_CHANCE, ConfigManager.GetFelliePortal(data.ID + 1, 6).BASE_CHANCE }, RequestedItemPool = new List<int>(), NextRoundStartTime = DateTime.UtcNow };
        }
        return data;
    }

    /// <summary>
    /// Rebuilds the slot chances from the five levels starting at the building's first unlock
    /// level, then scales them to sum to 1. Nothing changes while loading, or once the player is
    /// six or more levels past that minimum; with minimum 10, it stops from player level 16.
    /// </summary>
    public void RecalculateSlotChances(List<float> oldSlotChances, int buildingID, bool loading = false)
    {
        int minimumLevel = ConfigManager.GetBuilding(buildingID).MINIMUM_LEVEL[0];
        if (((minimumLevel + 6) <= PlayerManager.Level) || loading)
        {
            return;
        }
        List<float> slotChances = new List<float>();
        // Levels minimum to minimum + 4 add one entry per unlock, in order. Unlocks of levels the
        // player hasn't reached get 0, so slot positions stay fixed.
        for (int i = minimumLevel; i < (minimumLevel + 5); i++)
        {
            for (int j = 0; j < ConfigManager.GetLevel(i).FELLIE_UNLOCKS.Length; j++)
            {
                if (i <= PlayerManager.Level)
                {
                    // Each unlock code packs portal and slot as tens and units; for example, 23
                    // means portal 2, slot 3.
                    int portalID = ConfigManager.GetLevel(i).FELLIE_UNLOCKS[j] / 10;
                    int slotID = ConfigManager.GetLevel(i).FELLIE_UNLOCKS[j] % 10;
                    slotChances.Add(ConfigManager.GetFelliePortal(portalID, slotID).BASE_CHANCE);
                    continue;
                }
                slotChances.Add(0f);
            }
        }
        float chanceSum = 0f;
        for (int k = 0; k < slotChances.Count; k++)
        {
            chanceSum += slotChances[k];
        }
        // Chances 0.5, 0.3 and 0 sum to 0.8, so the scale is 1.25, giving 0.625, 0.375 and 0.
        float scale = 1f / chanceSum;
        for (int m = 0; m < slotChances.Count; m++)
        {
            slotChances[m] *= scale;
        }
        this.Data.PortalData.SlotChances = slotChances;
    }

    /// <summary>
    /// Ignored while BuildingManager is in its active state. Otherwise a ray from the mouse
    /// position, 10000 units long and masked to this object's layer, must hit this very object
    /// before the enclosure opens and stores the camera.
    /// </summary>
    private void OnClickEnclosure(Vector3 pos)
    {
        if (BuildingManager.Instance.CurrentState != BuildingManager.BuildingManagerState.active)
        {
            bool hitSelf = false;
            RaycastHit hitInfo = new RaycastHit();
            Ray ray = CameraManager.GameCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hitInfo, 10000f, 1 << base.gameObject.layer) && (hitInfo.transform.gameObject == base.gameObject))
            {
                hitSelf = true;
            }
            if (!hitSelf)
            {
                return;
            }
            this.ActivateEnclosure(true);
        }
    }

    /// <summary>
    /// Runs one phase per call, chosen by state. Phases share data only through fields (tempFellie
    /// and the plasma balls) and FellieManager's static spawn state.
    /// </summary>
    private IEnumerator SpawnNewFellieCoroutine(FellieSpawnSequenceState state)
    {
        // Init prepares hidden effects under the portal and waits 2 s instead of 1 s when there
        // are fellies walking to greeting points. It then fires the explosion and, 0.65 s later,
        // the coloured plasma ball.
        if (state == FellieSpawnSequenceState.Init)
        {
            FellieManager.FellieSpawningComplete = false;
            MoveFelliesToGreetingPosition();
            GameObject portalExplosion = Instantiate<GameObject>(CachedResources.Load<GameObject>("World/Fellies/Effects/Explosion1"));
            portalExplosion.transform.parent = this.portalEffectRoot.transform;
            portalExplosion.transform.localPosition = Vector3.zero;
            portalExplosion.transform.localEulerAngles = Vector3.zero;
            portalExplosion.SetActive(false);
            TemporaryObjects.Add(portalExplosion);
            PlasmaBall plasmaBall = Instantiate<PlasmaBall>(CachedResources.Load<PlasmaBall>("World/Fellies/Effects/PlasmaBall"));
            plasmaBall.transform.parent = this.portalEffectRoot.transform;
            plasmaBall.transform.localPosition = Vector3.zero;
            plasmaBall.transform.localEulerAngles = Vector3.zero;
            plasmaBall.gameObject.SetActive(false);
            TemporaryObjects.Add(plasmaBall.gameObject);
            yield return new WaitForSeconds((ActiveFellies.Count > 0) ? 2f : 1f);
            SoundManager.PlayUISound("fluffy_in_0" + FellieManager.CurrentFellieSpawning.ID.ToString(), 1f);
            portalExplosion.SetActive(true);
            yield return new WaitForSeconds(0.65f);
            plasmaBall.Initialize(FellieManager.GetFellieColor(FellieManager.CurrentFellieSpawning.PortalID, FellieManager.CurrentFellieSpawning.ID, 4));
            plasmaBall.SetAnimatorTrigger("spawn");
            SoundManager.PlayBGM(3);
        }
        else if (state == FellieSpawnSequenceState.SpawnFellie)
        {
            if (WindowManager.GetActiveWindow<GUIFellieEnclosure>() == null)
            {
                WindowManager.OpenWindow<GUIFellieEnclosure>();
            }
            // The lookup matches on ID alone. If the ID is already here, the existing fellie gains
            // experience and a hidden temporary copy is shown in its place; otherwise the fellie
            // is added through FellieManager and then looked up.
            tempFellie = this.ActiveFellies.Find(obj => obj.Data.ID == FellieManager.CurrentFellieSpawning.ID);
            bool fellieAlreadyExists = tempFellie != null;
            if (fellieAlreadyExists)
            {
                FellieManager.FellieAddExperience(tempFellie);
                tempFellie = Instantiate<Fellie>(CachedResources.Load<Fellie>("World/Fellies/Fellie_" + tempFellie.Data.PortalID.ToString()));
                tempFellie.transform.parent = transform;
                tempFellie.Initialize(this, FellieManager.CurrentFellieSpawning, true, true);
                TemporaryObjects.Add(tempFellie.gameObject);
            }
            else
            {
                FellieManager.AddFellie(FellieManager.CurrentFellieSpawning.EnclosureID, FellieManager.CurrentFellieSpawning.PortalID, FellieManager.CurrentFellieSpawning.ID, true);
                tempFellie = this.ActiveFellies.Find(obj => obj.Data.ID == FellieManager.CurrentFellieSpawning.ID);
            }
            // From here on, ResetEnclosure won't credit this spawn again.
            FellieManager.FellieSpawningComplete = true;
            tempFellie.transform.position = newFellieSpawnPoint.position;
            tempFellie.transform.rotation = newFellieSpawnPoint.rotation;
            tempFellie.Show(Fellie.FelliMovementState.Idle);
            // Spins five full turns (1800 degrees), eased over one second of frame time. The set
            // after the loop lands exactly on the end angle, since the last frame can pass 1.
            AnimationCurve rotationCurve = AnimationCurve.EaseInOut(0f, tempFellie.transform.eulerAngles.y, 1f, tempFellie.transform.eulerAngles.y + 1800f);
            float curveIndex = 0f;
            while (curveIndex < 1f)
            {
                curveIndex += Time.deltaTime;
                tempFellie.transform.eulerAngles = new Vector3(tempFellie.transform.eulerAngles.x, rotationCurve.Evaluate(curveIndex), tempFellie.transform.eulerAngles.z);
                yield return new WaitForEndOfFrame();
            }
            tempFellie.transform.eulerAngles = new Vector3(tempFellie.transform.eulerAngles.x, rotationCurve.Evaluate(1f), tempFellie.transform.eulerAngles.z);
            // A duplicate waits for the merge, with the existing twin walking to its greeting and
            // merge spot. A new fellie ends the sequence here: a happy cheer staggered 0.05 s
            // apart, then everyone returns to root positions and the game is saved.
            if (fellieAlreadyExists)
            {
                tempFellie.SetAnimatorTrigger("Idle");
                Fellie twinFellie = this.ActiveFellies.Find(obj => obj.Data.ID == tempFellie.Data.ID);
                twinFellie.MoveToGreetingAndMergePos(0f);
            }
            else
            {
                tempFellie.SetAnimatorTrigger("Happy");
                yield return new WaitForSeconds(0.05f);
                foreach (Fellie activeFellie in this.ActiveFellies)
                {
                    activeFellie.SetAnimatorTrigger("Happy");
                    yield return new WaitForSeconds(0.05f);
                }
                SoundManager.PlayUISound("fluffy_globe", 1f);
                yield return new WaitForSeconds(2f);
                foreach (Fellie activeFellie in this.ActiveFellies)
                {
                    activeFellie.SetAnimatorTrigger("Idle");
                }
                tempFellie.MoveToNewRandomPos(0f);
                FellieManager.Instance.SelectedEnclosure.MoveFelliesToRootPosition();
                PinManager.ShowFelliePins(FellieManager.Instance.SelectedEnclosure);
                if (WindowManager.IsWindowOpen<GUIFellieEnclosure>())
                {
                    WindowManager.GetActiveWindow<GUIFellieEnclosure>().infoButton.AssignInfoRects();
                }
                FellieManager.Summoning = false;
                GameManager.Instance.SaveGame(false);
            }
        }
        else if (state == FellieSpawnSequenceState.MergeFellie)
        {
            // The twin is the ActiveFellies member sharing tempFellie's ID. Both spin in opposite
            // directions on curves spanning 4 s and 7200 degrees, but the loop breaks once more
            // than 1 s has passed, so only the start of each curve plays.
            Fellie twinFellie = this.ActiveFellies.Find(obj => obj.Data.ID == tempFellie.Data.ID);
            this.plasmaBallNewFellie = Instantiate<PlasmaBall>(CachedResources.Load<PlasmaBall>("World/Fellies/Effects/PlasmaBall"));
            this.plasmaBallNewFellie.transform.parent = this.transform;
            this.plasmaBallNewFellie.transform.position = newFellieSpawnPoint.position;
            TemporaryObjects.Add(plasmaBallNewFellie.gameObject);
            this.plasmaBallTwinFellie = Instantiate<PlasmaBall>(CachedResources.Load<PlasmaBall>("World/Fellies/Effects/PlasmaBall"));
            this.plasmaBallTwinFellie.transform.parent = this.transform;
            this.plasmaBallTwinFellie.transform.position = newFellieGreetingPoint.position;
            TemporaryObjects.Add(plasmaBallTwinFellie.gameObject);
            AnimationCurve rotationCurveNewFellie = new AnimationCurve();
            AnimationCurve rotationCurveTwinFellie = new AnimationCurve();
            if (tempFellie != null)
            {
                rotationCurveNewFellie = AnimationCurve.EaseInOut(0f, tempFellie.transform.eulerAngles.y, 4f, tempFellie.transform.eulerAngles.y + 7200f);
                rotationCurveTwinFellie = AnimationCurve.EaseInOut(0f, twinFellie.transform.eulerAngles.y, 4f, twinFellie.transform.eulerAngles.y - 7200f);
            }
            float curveIndex = 0f;
            while (curveIndex < 4f)
            {
                curveIndex += Time.deltaTime;
                if (tempFellie != null)
                {
                    tempFellie.transform.eulerAngles = new Vector3(tempFellie.transform.eulerAngles.x, rotationCurveNewFellie.Evaluate(curveIndex), tempFellie.transform.eulerAngles.z);
                }
                twinFellie.transform.eulerAngles = new Vector3(twinFellie.transform.eulerAngles.x, rotationCurveTwinFellie.Evaluate(curveIndex), twinFellie.transform.eulerAngles.z);
                if (curveIndex > 1f)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            // After the spin, both fellies are hidden and replaced by the two plasma balls. The
            // balls are coloured for the spawning fellie and play their merge and greet
            // animations.
            SoundManager.PlayUISound("fluffy_samecolor", 1f);
            if (tempFellie != null)
            {
                tempFellie.Hide(true);
            }
            twinFellie.Hide(true);
            plasmaBallNewFellie.Initialize(FellieManager.GetFellieColor(FellieManager.CurrentFellieSpawning.PortalID, FellieManager.CurrentFellieSpawning.ID, 4));
            plasmaBallNewFellie.ExplodeSmall();
            plasmaBallNewFellie.SetAnimatorTrigger("merge");
            this.plasmaBallTwinFellie.Initialize(FellieManager.GetFellieColor(FellieManager.CurrentFellieSpawning.PortalID, FellieManager.CurrentFellieSpawning.ID, 4));
            this.plasmaBallTwinFellie.ExplodeSmall();
            this.plasmaBallTwinFellie.SetAnimatorTrigger("greet");
        }
        else if (state == FellieSpawnSequenceState.MergingComplete)
        {
            // The twin reappears at the spawn point with the same five-turn spin and everyone
            // cheers. The GUI then shows the fellie's progress, and after 2 s the temporary copy
            // is destroyed, the spawn is cleared and the game is saved.
            Fellie twinFellie = this.ActiveFellies.Find(obj => obj.Data.ID == tempFellie.Data.ID);
            twinFellie.transform.position = newFellieSpawnPoint.position;
            twinFellie.transform.rotation = newFellieSpawnPoint.rotation;
            twinFellie.Show(Fellie.FelliMovementState.Idle);
            AnimationCurve rotationCurve = AnimationCurve.EaseInOut(0f, twinFellie.transform.eulerAngles.y, 1f, twinFellie.transform.eulerAngles.y + 1800f);
            float curveIndex = 0f;
            while (curveIndex < 1f)
            {
                curveIndex += Time.deltaTime;
                twinFellie.transform.eulerAngles = new Vector3(twinFellie.transform.eulerAngles.x, rotationCurve.Evaluate(curveIndex), twinFellie.transform.eulerAngles.z);
                yield return new WaitForEndOfFrame();
            }
            twinFellie.transform.eulerAngles = new Vector3(twinFellie.transform.eulerAngles.x, rotationCurve.Evaluate(1f), twinFellie.transform.eulerAngles.z);
            tempFellie.SetAnimatorTrigger("Happy");
            yield return new WaitForSeconds(0.05f);
            foreach (Fellie activeFellie in this.ActiveFellies)
            {
                activeFellie.SetAnimatorTrigger("Happy");
                yield return new WaitForSeconds(0.05f);
            }
            WindowManager.GetActiveWindow<GUIFellieEnclosure>().infoButton.ShowFellieProgress(FellieManager.CurrentFellieSpawning.ID);
            yield return new WaitForSeconds(2f);
            foreach (Fellie activeFellie in this.ActiveFellies)
            {
                activeFellie.SetAnimatorTrigger("Idle");
            }
            FellieManager.CurrentFellieSpawning = null;
            UnityEngine.Object.Destroy(tempFellie.gameObject);
            FellieManager.MoveFelliesToRootPosition(null);
            PinManager.ShowFelliePins(FellieManager.Instance.SelectedEnclosure);
            FellieManager.Summoning = false;
            GameManager.Instance.SaveGame(false);
        }
    }

    /// <summary>
    /// Selects which phase SpawnNewFellieCoroutine runs on a given call.
    /// </summary>
    public enum FellieSpawnSequenceState
    {
        Init,
        SpawnFellie,
        MergeFellie,
        MergingComplete
    }
}
