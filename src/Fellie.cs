/*
 * Drives one creature inside an enclosure. Initialize sets up its data, colour, name and optional
 * pin, then either hides it or sends it wandering. Movement is a small state machine held in
 * CurrentMovementState: each Move* method sets a destination, an animator trigger and a timeout,
 * FixedUpdate pushes the Rigidbody toward the destination, and OnPositionReached picks the next
 * state and, after a wander, schedules another one. Update turns the body toward the target or a
 * fixed look point. Show and Hide fade the materials and gate everything through
 * hiddenAndInactive. Move*, Show, Hide and OnPositionReached call StopAllCoroutines, so a new
 * command cancels a pending walk, fade or eating sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fellie : MonoBehaviour
{
    /// <summary>
    /// The Move* states are in transit and are driven by FixedUpdate; the IdleIn* states hold still
    /// and face a fixed point in Update.
    /// </summary>
    public enum FelliMovementState
    {
        Idle = 0,
        Walking,
        MoveToRoot,
        MoveToGreetingPos,
        MoveToFellieGreetingPos,
        IdleInRoot,
        IdleInGreetingPos
    }
    
    public FellieEnclosure Enclosure { get; set;}

    public FelliMovementState CurrentMovementState { get; set; }

    public FellieData Data { get; set; }

    /// <summary>
    /// Fetched in Initialize; SetAnimatorTrigger fetches it again if it is still null.
    /// </summary>
    private Animator animator;

    /// <summary>
    /// One of four object groups. Each Set*Mode helper enables its own group and disables the other
    /// three.
    /// </summary>
    [SerializeField]
    private List <GameObject> awakeGameobjects;

    /// <summary>
    /// Update treats Vector3.zero as no target, and OnPositionReached resets it to zero.
    /// </summary>
    private Vector3 currentMoveToPosition;

    [SerializeField]
    private SkinnedMeshRenderer fur3DObjects;

    public Action OnRootPositionReached { get; set; }
    [SerializeField]
    private List<GameObject> happyGameobjects;

    [SerializeField]
    private List<GameObject> eatGameObjects;
    /// <summary>
    /// Set as HideCoroutine starts and cleared only once ShowCoroutine finishes. While it is set,
    /// FixedUpdate, Update, the Move* methods and OnPositionReached return early.
    /// </summary>
    private bool hiddenAndInactive;

    /// <summary>
    /// Timeout counted down every physics step. When it reaches zero or below, a move ends as if
    /// the target were reached. For example, 6 s at 30 units per second covers up to 180 units.
    /// </summary>
    private float movementStateTimer;

    [SerializeField]
    private List<SkinnedMeshRenderer> normal3DGameObjects;

    [SerializeField]
    private Transform pinTransform;
    public Transform PinTransform { get{ return this.pinTransform;}}
    /// <summary>
    /// Passed as the pitch of every world sound; nothing here changes it.
    /// </summary>
    private float pitchValue = 1f;
    public float StartTimer { get; set; }

    [SerializeField]
    private List <GameObject> sleepyGameobjects;

    public float Timer { get; set; }

    /// <summary>
    /// Holds the trigger last applied by a Set*Mode helper. SetAnimatorTrigger drops a request that
    /// matches it, so calls repeated every frame from Update do not restart animations or sounds.
    /// </summary>
    private string lastAnimationTrigger = "";
    
    public FelliePin Pin { get; set; }
    
    public void Hide(bool instantHide = false)
    {
        // Stops a running fade-in or walk so it cannot fight the fade-out.
        StopAllCoroutines();
        StartCoroutine(HideCoroutine(instantHide));
    }

    public void Awake()
    {
        // Removing the handler before adding it keeps it from being subscribed twice.
        this.OnRootPositionReached -= SetAnimationAccordingToProductionState;
        this.OnRootPositionReached += SetAnimationAccordingToProductionState;
    }

    public void Initialize(FellieEnclosure enclosure, FellieData data = null, bool spawnHidden = false, bool noPin = false)
    {
        animator = GetComponent <Animator>();

        Enclosure = enclosure;

        // With no saved data, a fresh record with ID 1 and level 1 is tied to the enclosure's
        // portal, and FellieManager is asked for a new item.
        if (data == null)
        {
            Data = new FellieData();
            Data.PortalID = enclosure.Data.PortalData.PortalID;
            Data.EnclosureID = enclosure.Data.ID;
            // ID is 1-based. It indexes GreetingPoints and FellieRootPosition as ID - 1, and it is
            // appended to sound names.
            Data.ID = 1;
            Data.Level = 1;
            FellieManager.FellieRequestNewItem(this);
        }

        else
        {
            Data = data;
        }

        fur3DObjects.material.SetColor("_ColorOverlay", FellieManager.GetFellieColor(Data.PortalID, Data.ID, 4));
        // Offsets the fur material's render queue by ID, so each creature's fur gets its own queue
        // value.
        fur3DObjects.material.renderQueue += Data.ID;

        // For example, PortalID 3 and ID 2 give "Fellie_3.2".
        name = "Fellie_" + Data.PortalID + "." + Data.ID;

        // MoveToNewRandomPos does nothing in the WaitingForItems and FinishedProduction states, so
        // those creatures stay where they spawned.
        if (spawnHidden)
        {
            Hide(true);
        }
        else
        {
            MoveToNewRandomPos();
        }

        // The animation is applied even for a hidden spawn, so it is already correct when Show
        // fades the creature in.
        SetAnimationAccordingToProductionState();


        if (!noPin)
        {
            this.Pin = PinManager.GeneratePin(this.pinTransform, PinManager.PinTypes.fellie) as FelliePin;
            this.Pin.Initialize(this);
        }
    }

    /// <summary>
    /// Maps the production state to a trigger: WaitingForItems to Sleep, RunningProduction to Walk,
    /// FinishedProduction to Happy, anything else to Idle.
    /// </summary>
    public void SetAnimationAccordingToProductionState()
    {
        if(Data.StateOfProduction == FellieData.FellieDataState.WaitingForItems)
        {
            SetAnimatorTrigger("Sleep");
        }
        else if(Data.StateOfProduction == FellieData.FellieDataState.RunningProduction)
        {
            SetAnimatorTrigger("Walk");
        }
        else if (Data.StateOfProduction == FellieData.FellieDataState.FinishedProduction)
        {
            SetAnimatorTrigger("Happy");
        }
        else
        {
            SetAnimatorTrigger("Idle");
        }
    }

    /// <summary>
    /// Shows the pin and takes it out of global show/hide, so it stays visible.
    /// </summary>
    public void SetPinToPermanent()
    {
        if (Pin != null)
        {
            Pin.IgnoreGlobalShowHide = true;
            Pin.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Gives the pin back to global show/hide after a 0.1 s wait. A StopAllCoroutines call within
    /// that window stops the coroutine and leaves the flag set.
    /// </summary>
    public void SetPinToNormal()
    {
        if (Pin != null)
        {
            StartCoroutine(SetPinToNormalCoroutine());
        }
    }

    public IEnumerator SetPinToNormalCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        Pin.IgnoreGlobalShowHide = false;
    }

    /// <summary>
    /// Rushes to the enclosure's NewFellieGreetingPoint with a 3 s timeout. Arrival starts the
    /// merge spawn in OnPositionReached.
    /// </summary>
    public void MoveToGreetingAndMergePos(float delay = 0f)
    {
        if (hiddenAndInactive)
            return;

        StopAllCoroutines();

        SetDestination(Enclosure.NewFellieGreetingPoint.position);

        SetAnimatorTrigger("WalkQuick");

        movementStateTimer = 3f;

        CurrentMovementState = FelliMovementState.MoveToFellieGreetingPos;
    }

    public void MoveToGreetingPos(float delay = 0f)
    {
        if (hiddenAndInactive)
            return;

        StopAllCoroutines();

        // For example, ID 1 uses GreetingPoints[0].
        SetDestination(Enclosure.GreetingPoints[Data.ID - 1].position);

        SetAnimatorTrigger("WalkQuick");

        movementStateTimer = 6f;

        CurrentMovementState = FelliMovementState.MoveToGreetingPos;
    }

    public void MoveToNewRandomPos(float delay = 0f)
    {
        // Hidden, waiting and finished creatures do not wander; the latter two keep their Sleep or
        // Happy pose.
        if (hiddenAndInactive || Data.StateOfProduction == FellieData.FellieDataState.WaitingForItems ||
                                   Data.StateOfProduction == FellieData.FellieDataState.FinishedProduction)
            return;

        StopAllCoroutines();

        // While producing, the state drops to Idle so FixedUpdate stops pushing until the
        // coroutine chooses a target and sets Walk itself.
        if (Data.StateOfProduction == FellieData.FellieDataState.RunningProduction)
            CurrentMovementState = Fellie.FelliMovementState.Idle;
        else
            SetAnimationAccordingToProductionState();

        StartCoroutine(MoveToNewRandomPosCoroutine(delay));
    }

    public void MoveToRootPos()
    {
        if (hiddenAndInactive)
            return;

        StopAllCoroutines();

        // Uses the same ID - 1 index as the greeting points, into the per-creature root positions.
        SetDestination(Enclosure.FellieRootPosition[Data.ID - 1].position);

        SetAnimatorTrigger("WalkQuick");

        movementStateTimer = 6f;

        CurrentMovementState = FelliMovementState.MoveToRoot;
    }

    public void SetAnimatorTrigger(string triggerName)
    {
        // EatingAnimation only sets Walk and Eating, so any other trigger cancels it. This check
        // runs before the repeat check, so even a repeated trigger cancels it.
        if (triggerName != "Walk" && triggerName != "Eating" && eatingRoutine != null)
            StopCoroutine(eatingRoutine);

        if (triggerName == lastAnimationTrigger)
            return;

        if (animator == null)
            animator = GetComponent<Animator>();

        // All six triggers are cleared so one still pending in the animator cannot fire after the
        // new one.
        animator.ResetTrigger("Idle");
        animator.ResetTrigger("WalkQuick");
        animator.ResetTrigger("Sleep");
        animator.ResetTrigger("Happy");
        animator.ResetTrigger("Walk");
        animator.ResetTrigger("Eating");

        switch (triggerName)
        {
            case "Idle":
                SetAwakeMode(triggerName);
                // The sound name appends ID: ID 2 gives "fluffy_idle_02", and ID 12 gives
                // "fluffy_idle_012".
                SoundManager.PlayWorldSound(gameObject, "fluffy_idle_0" + Data.ID, -1f, 1f, pitchValue);
                break;

            case "WalkQuick":
                SetAwakeMode(triggerName);
                SoundManager.PlayWorldSound(gameObject, "fluffy_bounce_0" + Data.ID, -1f, 1f, pitchValue);
                break;

            case "Happy":
                SetHappyMode(triggerName);
                SoundManager.PlayWorldSound(gameObject, "fluffy_bounce_0" + Data.ID, -1f, 1f, pitchValue);
                break;

            case "Walk":
                SetAwakeMode(triggerName);
                SoundManager.PlayWorldSound(gameObject, "fluffy_bounce_0" + Data.ID, -1f, 1f, pitchValue);
                break;

            case "Sleep":
                SetSleepyMode(triggerName);
                SoundManager.PlayWorldSound(gameObject, "fluffy_snoring_0" + Data.ID, -1f, 1f, pitchValue);
                break;

            // Eating plays no sound here; EatingAnimation plays its sound just before it sets this
            // trigger.
            case "Eating":
                SetEatMode(triggerName);
                break;
        }
        
        animator.SetTrigger(triggerName);
    }

    /// <summary>
    /// Only stores the target. Motion starts once CurrentMovementState is set to a moving state.
    /// </summary>
    public void SetDestination(Vector3 toPosition)
    {
        currentMoveToPosition = toPosition;
    }

    public void Show(FelliMovementState stateAfterActivation, bool instantShow = false)
    {
        StopAllCoroutines();

        // The object is activated first, because Unity cannot start a coroutine on an inactive
        // GameObject.
        gameObject.SetActive(true);

        StartCoroutine(ShowCoroutine(stateAfterActivation, instantShow));
    }

    /// <summary>
    /// Each call subtracts one physics step. Once Timer reaches zero or below it reloads from
    /// StartTimer; for example, with StartTimer 2 and a 0.02 step it reloads after 100 calls.
    /// </summary>
    private void CountDownAndResetTimer()
    {
        Timer = Timer - Time.fixedDeltaTime;

        if (Timer <= 0) Timer = StartTimer;
    }

    private void FixedUpdate()
    {
        if (hiddenAndInactive)
            return;

        // Runs in every state but is only checked in the moving states.
        movementStateTimer -= Time.fixedDeltaTime;

        switch (CurrentMovementState)
        {
            case FelliMovementState.Walking:
                float distance = Vector3.Distance(transform.position, currentMoveToPosition);

                // A wander keeps a solid collider, so bumping another creature ends the walk
                // through OnCollisionEnter. The other moves switch to a trigger and run at 30
                // units per second, so they pass through other creatures.
                GetComponent<SphereCollider>().isTrigger = false;

                // Arrival means within 1 unit or timed out. Velocity is re-aimed each step along
                // the full 3D offset, including any height difference.
                if (distance < 1f || movementStateTimer <= 0)
                {
                    OnPositionReached();
                }
                else
                   GetComponent<Rigidbody>().velocity = (currentMoveToPosition - transform.position).normalized * 15f;
                break;

            case FelliMovementState.MoveToFellieGreetingPos:
                distance = Vector3.Distance(transform.position, currentMoveToPosition);

                if (distance < 1f || movementStateTimer <= 0f)
                {
                    GetComponent<SphereCollider>().isTrigger = false;
                    OnPositionReached();
                }
                else
                {
                    GetComponent<SphereCollider>().isTrigger = true;
                    GetComponent<Rigidbody>().velocity = (currentMoveToPosition - transform.position).normalized * 30f;
                }
                break;

            case FelliMovementState.MoveToRoot:
            case FelliMovementState.MoveToGreetingPos:
                distance = Vector3.Distance(transform.position, currentMoveToPosition);

                if (distance < 1f || movementStateTimer <= 0)
                {
                    GetComponent<SphereCollider>().isTrigger = false;
                    OnPositionReached();
                }
                else
                {
                    GetComponent<SphereCollider>().isTrigger = true;
                    GetComponent<Rigidbody>().velocity = (currentMoveToPosition - transform.position).normalized * 30f;
                }
                break;
        }
    }

    /// <summary>
    /// Alpha drops by deltaTime each frame, about a one-second fade; instantHide drops it by 1 in a
    /// single pass. The flag is set first so movement stops at once.
    /// </summary>
    IEnumerator HideCoroutine(bool instantHide)
    {
        hiddenAndInactive = true;
        

        float alpha = 1f;

        while (alpha > 0f)
        {
            alpha -= instantHide ? 1f : Time.deltaTime;

            foreach (SkinnedMeshRenderer mr in normal3DGameObjects)
            {
                mr.material.SetFloat("_Alpha", alpha);
            }

            fur3DObjects.material.SetFloat("_Alpha", alpha);

            yield return new WaitForEndOfFrame();
        }

        // The loop can overshoot below zero, so alpha is pinned to exactly 0 before the object is
        // deactivated.
        foreach (SkinnedMeshRenderer mr in normal3DGameObjects)
        {
            mr.material.SetFloat("_Alpha", 0f);
        }

        fur3DObjects.material.SetFloat("_Alpha", 0f);

        gameObject.SetActive(false);

        yield return null;
    }

    #region CoRoutines

    /// <summary>
    /// Waits the delay, then draws random points in the enclosure rectangle at the current height
    /// until one passes every test. Each retry waits a physics step, and it waits frame by frame
    /// while BuildingManager is active. It keeps retrying as long as no candidate passes.
    /// </summary>
    private IEnumerator MoveToNewRandomPosCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 rootPos = this.transform.position + GetComponent<SphereCollider> ().center;

        Vector3 newPos = new Vector3(UnityEngine.Random.Range(Enclosure.EnclosureTopLeftCornerPosition.x,
                                                                Enclosure.EnclosureBottomRightCornerPosition.x),
                                        transform.position.y,
                                        UnityEngine.Random.Range(Enclosure.EnclosureTopLeftCornerPosition.z,
                                                                Enclosure.EnclosureBottomRightCornerPosition.z));
        
        // A candidate is rejected if another creature is near it, if it lies within 10 units of
        // the collider centre, or if a creature blocks the flat line to it. For example, centre
        // (0,1,0) and candidate (6,0,6) are about 8.5 apart, so that candidate is redrawn.
        while(Enclosure.IsFellieNearbyPosition(this, newPos) || Vector3.Distance(rootPos, newPos) < 10f ||
              SearchForOtherFellieInLine((new Vector3 (newPos.x, rootPos.y, newPos.z) - rootPos).normalized, Vector3.Distance(new Vector3(newPos.x, rootPos.y, newPos.z), rootPos)) != null)
        {
            while (BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForFixedUpdate();

            newPos = new Vector3(UnityEngine.Random.Range(Enclosure.EnclosureTopLeftCornerPosition.x,
                                                                Enclosure.EnclosureBottomRightCornerPosition.x),
                                        transform.position.y,
                                        UnityEngine.Random.Range(Enclosure.EnclosureTopLeftCornerPosition.z,
                                                                Enclosure.EnclosureBottomRightCornerPosition.z));

        }

        SetDestination(newPos);

        SetAnimatorTrigger("Walk");

        CurrentMovementState = FelliMovementState.Walking;

        movementStateTimer = 6f;
    }

    /// <summary>
    /// Only wandering creatures react. Touching another creature ends the walk early, which then
    /// schedules a fresh wander.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (CurrentMovementState != FelliMovementState.Walking)
            return;

        Fellie f = collision.gameObject.GetComponent<Fellie>();

        if(f != null)
        {
            OnPositionReached();
        }
    }

    /// <summary>
    /// Ends the current move: stops coroutines, zeroes velocity, sets Idle and then chooses the
    /// follow-up state. wasWandering is read before the state changes.
    /// </summary>
    private void OnPositionReached()
    {
        if (hiddenAndInactive)
            return;

        StopAllCoroutines();

        GetComponent<Rigidbody>().velocity = Vector3.zero;

        bool wasWandering = CurrentMovementState == FelliMovementState.Walking;

        SetAnimatorTrigger("Idle");


        if(CurrentMovementState == FelliMovementState.MoveToRoot)
        {
            // Snaps to the exact root, since arrival is accepted within 1 unit or on timeout.
            transform.position = currentMoveToPosition;

            // By default this is SetAnimationAccordingToProductionState, subscribed in Awake,
            // which can replace the Idle trigger just set.
            if (OnRootPositionReached != null)
                OnRootPositionReached();
        }

        switch(CurrentMovementState)
        {
            case FelliMovementState.MoveToRoot:
                CurrentMovementState = FelliMovementState.IdleInRoot;
                // A creature set up with noPin has no Pin, so the pin state is only read when one
                // exists.
                if (Pin != null && Pin.CurrentState == FelliePin.PinState.RunningProduction)
                {
                    SetAnimatorTrigger("Walk");
                }
                break;
            case FelliMovementState.MoveToGreetingPos:
                CurrentMovementState = FelliMovementState.IdleInGreetingPos;
                break;

            case FelliMovementState.MoveToFellieGreetingPos:
                CurrentMovementState = FelliMovementState.Idle;
                // Arriving at the merge point hands off to FellieManager with its current spawning
                // record and the MergeFellie step.
                FellieManager.ActivateEnclosureAndSpawnFellie(FellieManager.CurrentFellieSpawning.EnclosureID, FellieManager.CurrentFellieSpawning, FellieEnclosure.FellieSpawnSequenceState.MergeFellie, false);

                break;
            default:
                CurrentMovementState = FelliMovementState.Idle;
                break;
        }

        // Zero tells Update there is no target to face.
        currentMoveToPosition = Vector3.zero;


        if (wasWandering)
        {
            // Waits a random 1 to 3 s before the next wander.
            MoveToNewRandomPos(UnityEngine.Random.Range(1f, 3f));
        }

    }
    #endregion

    /// <summary>
    /// Casts a ray from the collider centre against the Fellie layer only. Returns the creature
    /// whose collider is hit first, or null.
    /// </summary>
    private Fellie SearchForOtherFellieInLine(Vector3 forwardVector, float searchDistance)
    {
        // Turns the layer index into a one-bit mask; for example, layer 8 gives 256.
        LayerMask mask = 1 << LayerMask.NameToLayer("Fellie");

        RaycastHit hit;

        Vector3 startPosition = this.transform.position + GetComponent<SphereCollider>().center;

        if (Physics.Raycast(startPosition, forwardVector, out hit, searchDistance, mask))
        {
            return hit.collider.gameObject.GetComponent<Fellie>();
        }

        return null;
    }

    private Coroutine eatingRoutine;
    /// <summary>
    /// Keeps the handle so SetAnimatorTrigger can stop this sequence.
    /// </summary>
    public void StartEating()
    {
        eatingRoutine = StartCoroutine(EatingAnimation());
    }

    /// <summary>
    /// Runs Walk, then after 1.25 s plays the sound and sets Eating, then after 1.5 s returns to
    /// Walk, 2.75 s in all.
    /// </summary>
    IEnumerator EatingAnimation()
    {
        SetAnimatorTrigger("Walk");
        yield return new WaitForSeconds(1.25f);
        SoundManager.PlayUISound("fluffy_eating");
        SetAnimatorTrigger("Eating");
        yield return new WaitForSeconds(1.5f);
        SetAnimatorTrigger("Walk");
    }

    /// <summary>
    /// Disables the other three groups before enabling this one, so an object listed in several
    /// groups ends up enabled. The other Set*Mode helpers follow the same pattern.
    /// </summary>
    private void SetAwakeMode(string triggerName)
    {
        lastAnimationTrigger = triggerName;

        foreach (GameObject go in happyGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in sleepyGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in eatGameObjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in awakeGameobjects)
        {
            go.SetActive(true);
        }
    }

    private void SetHappyMode(string triggerName)
    {
        lastAnimationTrigger = triggerName;

        foreach (GameObject go in awakeGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in sleepyGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in eatGameObjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in happyGameobjects)
        {
            go.SetActive(true);
        }
    }

    private void SetSleepyMode(string triggerName)
    {
        lastAnimationTrigger = triggerName;

        foreach (GameObject go in awakeGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in happyGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in eatGameObjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in sleepyGameobjects)
        {
            go.SetActive(true);
        }
    }

    private void SetEatMode(string triggerName)
    {
        lastAnimationTrigger = triggerName;

        foreach (GameObject go in awakeGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in happyGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in sleepyGameobjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in eatGameObjects)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Mirror of HideCoroutine. Alpha rises by deltaTime, or by 1 for instantShow, and is pinned to
    /// 1. The flag is cleared only after the fade, so the creature stays inert while it appears.
    /// </summary>
    private IEnumerator ShowCoroutine(FelliMovementState stateAfterActivation, bool instantShow)
    {
        float alpha = 0f;

        while (alpha < 1f)
        {
            alpha += instantShow ? 1f : Time.deltaTime;

            foreach (SkinnedMeshRenderer mr in normal3DGameObjects)
            {
                mr.material.SetFloat("_Alpha", alpha);
            }

            fur3DObjects.material.SetFloat("_Alpha", alpha);

            yield return new WaitForEndOfFrame();
        }

        foreach (SkinnedMeshRenderer mr in normal3DGameObjects)
        {
            mr.material.SetFloat("_Alpha", 1f);
        }

        fur3DObjects.material.SetFloat("_Alpha", 1f);

        hiddenAndInactive = false;

        // The IdleIn* states are mapped to their Move* methods, so a creature shown at rest first
        // walks back to its spot.
        switch (stateAfterActivation)
        {
            case FelliMovementState.Idle:
                SetAnimatorTrigger("Idle");
                break;

            case FelliMovementState.MoveToGreetingPos:
            case FelliMovementState.IdleInGreetingPos:
                MoveToGreetingPos();
                break;

            case FelliMovementState.MoveToRoot:
            case FelliMovementState.IdleInRoot:
                MoveToRootPos();
                break;
            case FelliMovementState.MoveToFellieGreetingPos:
                MoveToGreetingAndMergePos();
                break;
            case FelliMovementState.Walking:
                MoveToNewRandomPos();
                break;
        }

        yield return null;
    }

    private void Update()
    {
        if (hiddenAndInactive)
            return;

        // Starts from the current rotation, so states not listed below keep their heading.
        Quaternion toRot = transform.rotation;

        switch (CurrentMovementState)
        {
            case FelliMovementState.Walking:
                if (!currentMoveToPosition.Equals(Vector3.zero))
                {
                    toRot = currentMoveToPosition.Equals(Vector3.zero) ? transform.rotation : Quaternion.LookRotation(currentMoveToPosition - transform.position);
                }
                break;

            case FelliMovementState.MoveToFellieGreetingPos:
                if (!currentMoveToPosition.Equals(Vector3.zero))
                {
                    // While heading to the merge point, the creature faces NewFellieSpawnPoint
                    // rather than its destination.
                    toRot = Quaternion.LookRotation(Enclosure.NewFellieSpawnPoint.position - transform.position);
                }
                break;

            case FelliMovementState.MoveToRoot:
            case FelliMovementState.MoveToGreetingPos:
                if (!currentMoveToPosition.Equals(Vector3.zero))
                {
                    toRot = currentMoveToPosition.Equals(Vector3.zero) ? transform.rotation : Quaternion.LookRotation(currentMoveToPosition - transform.position);
                }
                break;

            case FelliMovementState.IdleInRoot:
                // The look point is flattened to the creature's height, so only the yaw changes.
                toRot = Quaternion.LookRotation(new Vector3(Enclosure.LookFromPoint.position.x, transform.position.y, Enclosure.LookFromPoint.position.z) - transform.position);
                break;

            case FelliMovementState.IdleInGreetingPos:
                toRot = Quaternion.LookRotation(new Vector3(Enclosure.Portal.transform.position.x, transform.position.y, Enclosure.Portal.transform.position.z) - transform.position);
                break;

            case FelliMovementState.Idle:
                // Reapplies the production animation every frame unless FellieManager is
                // summoning. Repeats are dropped in SetAnimatorTrigger.
                if (!FellieManager.Summoning)
                    SetAnimationAccordingToProductionState();
                break;
        }

        // Turns a fraction of 5 × deltaTime per frame, about 0.083 at 60 fps, so the heading eases
        // toward toRot.
        transform.rotation = Quaternion.Slerp(transform.rotation, toRot, 5f * Time.deltaTime);
    }
}
