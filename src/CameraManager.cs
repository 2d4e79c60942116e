/*
 * Moves a camera rig in response to user input and in scripted glides, through a singleton whose
 * static members all go through `Instance`, which `Awake` sets. `SetActive` attaches `Move`,
 * `Zoom` and `Rotate` to `InputManager` events, and `Release` can start momentum fade-outs when a
 * drag ends. Scripted motion runs in tracked move, rotation and follow coroutines. Starting one
 * stops those it conflicts with, and a move glide switches input off until it finishes. Zooming
 * walks a cached list of points on the camera's forward line between `zoomMin` and `zoomMax`, and
 * after drags and rotations the rig is pushed back inside `moveArea` and the island extents.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Handles all camera movement. These include input and cutscene animations.
/// </summary>
public class CameraManager : MonoBehaviour {
    public delegate void FarOut();
    /// <summary>
    /// Raised at the end of every `Zoom` call that gets past the `isActive` check, including calls
    /// that leave the camera where it is.
    /// </summary>
    public static event FarOut OnCameraZoomed;
    /// <summary>
    /// Static, so it is shared. `MoveToPositionCoroutine` sets it at the start of a glide and
    /// clears it at the end, and `StopMovement` also clears it when it cuts a glide short.
    /// </summary>
    public static bool MoveRoutineRuns = false;
    [SerializeField]
    Camera gameCamera;

    /// <summary>
    /// Kept as `IEnumerator` handles so the same instance can be passed to `StopCoroutine`, or to
    /// `StartCoroutine` again in `StopMovement`.
    /// </summary>
    IEnumerator actualFollowCoroutine;
    IEnumerator actualMoveCoroutine;
    IEnumerator actualRotationCoroutine;
    /// <summary>
    /// Value that `GetCurrentZoomCurveValue` hands back whenever the rig is not sitting exactly at
    /// `zoomMin`. `StorePosition` overwrites it with the live zoom value.
    /// </summary>
    float ZoomCurveValueSave = 0.575f;
    /// <summary>
    /// Zoom parameter that `Zoom` keeps in [0, 1] and rounds to two decimals.
    /// </summary>
    float currentZoomCurveValue;
    /// <summary>
    /// True while the input handlers are subscribed. `SetActive` compares against it so it never
    /// subscribes twice or releases twice.
    /// </summary>
    bool isActive;
    bool isFollowing = false;
    bool isInAction;
    GameObject lastClickedObject;
    Vector3 lastMovementDirection;
    float lastMovementSpeed;
    float lastMovementTime;
    /// <summary>
    /// Null means no drag is in progress. `Move` records the first pointer position here and
    /// measures deltas from it, and `Release` clears it.
    /// </summary>
    Vector3? lastPosition;
    /// <summary>
    /// The four rotation fields are the last rotation step taken by `Rotate`, which
    /// `CameraRotationFadeOut` replays with a shrinking angle.
    /// </summary>
    float lastRotationAngle;
    Vector3 lastRotationAxis;
    Vector3 lastRotationPoint;
    float lastRotationTime;
    Vector3 lastZoomToPosition;
    /// <summary>
    /// X and y of this Rect bound world x and world z. An all-default Rect turns the bounds check
    /// off.
    /// </summary>
    [SerializeField]
    Rect moveArea;
    [SerializeField]
    float moveSensitivity;
    /// <summary>
    /// Name of a single physics layer used for every ground raycast. When it is empty, no raycasts
    /// are made.
    /// </summary>
    [SerializeField]
    string raycastMask;
    [SerializeField]
    float rotationSensitivity;
    /// <summary>
    /// Together with `storedRotation` and `storedCameraTilt`, a stack of saved views. The three
    /// lists are always pushed, popped and cleared together, so index i in each belongs to the same
    /// view.
    /// </summary>
    List<Vector3> storedPosition;

    /// <summary>
    /// Height above which the pins are hidden. It is checked only once, in `Awake`.
    /// </summary>
    [SerializeField]
    float cameraHeightEventThreshold;
    List<float> storedCameraTilt;
    List<Quaternion> storedRotation;
    Coroutine zoomCoRoutine;
    /// <summary>
    /// Zoom path sampled by `ComputeZoomPoints`. `Move`, `Rotate` and `GetCurrentZoomCurveValue`
    /// clear it so the next zoom rebuilds it from the rig's new pose.
    /// </summary>
    List<Vector3> currentPoints = new List<Vector3>();
    /// <summary>
    /// Maps the zoom value to a fraction of the way along `currentPoints`. `Zoom` multiplies the
    /// curve output by 1000 and uses it as a list index.
    /// </summary>
    [SerializeField]
    AnimationCurve zoomCurve;
    [SerializeField]
    float zoomMax;
    [SerializeField]
    float zoomMin;
    /// <summary>
    /// Output times 100 becomes the camera's local x rotation (pitch) during a zoom.
    /// </summary>
    [SerializeField]
    AnimationCurve tiltCurve;
    float angle;
    float followDistanceX;
    float followDistanceZ;
    Vector3 lastFollowTargetPosition;
    /// <summary>
    /// Velocity state that `Vector3.SmoothDamp` carries from one frame to the next in the follow
    /// loop.
    /// </summary>
    Vector3 followVelocity;

    /// <summary>
    /// Resolves the camera lazily from `Camera.main` when none is assigned, and caches it in the
    /// field.
    /// </summary>
    public static Camera GameCamera {
        get {
            if (Instance.gameCamera == null) {
                Instance.gameCamera = Camera.main;
            }
            return Instance.gameCamera;
        }
    }
    public static CameraManager Instance { get; set; }
    /// <summary>
    /// If the camera is following an object this returns true.
    /// </summary>
    public static bool IsFollowing {
        get {
            return Instance.isFollowing;
        }
    }
    /// <summary>
    /// Is the camera just animating or switching views automatically, instead of moved by the user?
    /// </summary>
    public static bool IsInAction {
        get {
            return Instance.isInAction;
        }
    }
    /// <summary>
    /// Whats the current maximum distance between the max zoom and the ground?
    /// </summary>
    public static float MaxHeight {
        get {
            return Instance.zoomMax;
        }
    }
    /// <summary>
    /// One-shot listeners. A finished glide invokes them and then removes them, and so does the
    /// start of `FollowTarget`.
    /// </summary>
    public static UnityEngine.Events.UnityEvent OnTrackingEnd { get; set; }
    /// <summary>
    /// What UI object is currently underneath the users touch or mouse position?
    /// </summary>
    public static GameObject UIElementUnderTouchOfMouse {
        get {
            return Instance.lastClickedObject;
        }
    }


    public static void SetNearClippingPlane(float distance) {
        GameCamera.nearClipPlane = distance;
    }
    public static void SetFarClippingPlane(float distance) {
        GameCamera.farClipPlane = distance;
    }

    /// <summary>
    /// Returns the distance between max zoom and min zoom.
    /// </summary>
    public static float ZoomDistance {
        get {
            return Instance.zoomMax - Instance.zoomMin;
        }
    }

    /// <summary>
    /// Casts a ray from the rig's x/z at the given height along the camera's forward direction,
    /// then shifts the rig by the gap between the hit and the wanted ground point, so that after
    /// the move the view centre lands on `position` (`position.y` is world z). For example, a hit
    /// at (10, 0, 20) with a target of (15, 30) gives a shift of +5 in x and +10 in z. It returns
    /// the destination, or `Vector3.zero` when the mask is empty or the ray misses. A `time` of 0
    /// jumps straight there.
    /// </summary>
    public static Vector3 CenterOnPoint(Vector2 position, float time, float height, Quaternion? newRotation = null) {
        // Raycast towards ground, based on camera characteristics and position.
        if (!string.IsNullOrEmpty(Instance.raycastMask)) {
            RaycastHit raycastHit;
            int layerMask = 1 << LayerMask.NameToLayer(Instance.raycastMask);
            if (Physics.Raycast(new Vector3(Instance.transform.position.x, height, Instance.transform.position.z), GameCamera.transform.forward, out raycastHit, Mathf.Infinity, layerMask)) {
                // Translate the hitpoint to the designated initial position.
                Vector3 deltaToPosition = new Vector3(position.x - raycastHit.point.x, height - Instance.transform.position.y, position.y - raycastHit.point.z);
                MoveToPoint(Instance.transform.position + deltaToPosition, newRotation, time, true, 28.9f);
                return Instance.transform.position + deltaToPosition;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Keeps the current height, so only the horizontal position changes.
    /// </summary>
    public static void CenterOnPoint(Vector2 position, float time) {
        StopFollowing();
        CenterOnPoint(position, time, Instance.transform.position.y);
    }

    /// <summary>
    /// Fires and clears the pending `OnTrackingEnd` listeners first, then stops all coroutines.
    /// `StopMovement` restarts the previous follow coroutine, and the check below stops it again
    /// before the new one is stored and started.
    /// </summary>
    public static void FollowTarget(Transform target, float distance, float height, float speed = 5f, bool lerping = true) {
        if (OnTrackingEnd != null) {
            OnTrackingEnd.Invoke();
            OnTrackingEnd.RemoveAllListeners();
        }
        StopMovement();
        if (Instance.actualRotationCoroutine != null) {
            Instance.StopCoroutine(Instance.actualRotationCoroutine);
        }
        if (Instance.actualMoveCoroutine != null) {
            Instance.StopCoroutine(Instance.actualMoveCoroutine);
        }
        if (Instance.actualFollowCoroutine != null) {
            Instance.StopCoroutine(Instance.actualFollowCoroutine);
        }
        Instance.actualFollowCoroutine = Instance.FollowTargetCoroutine(target, distance, height, speed, lerping);
        Instance.StartCoroutine(Instance.actualFollowCoroutine);
        Instance.isFollowing = true;
    }

    /// <summary>
    /// Is the camera overlaying a UI element - and not the ground array?
    /// </summary>
    public static bool IsOverUIElement() {
        if (UIElementUnderTouchOfMouse == null) return false;
        return false;
    }
    /// <summary>
    /// A null position or rotation leaves that part of the pose as it is. With `timeInSeconds` of 0
    /// or less, the pose is set at once, and tilt, input state and `OnTrackingEnd` are left alone.
    /// Otherwise any running move and rotation coroutines are replaced by a timed glide.
    /// </summary>
    public static void MoveToPoint(Vector3? position, Quaternion? rotation, float timeInSeconds, bool easeInOut = true, float cameraTilt = 28.9f, bool withoutUI = false) {
        StopFollowing();
        if (timeInSeconds > 0) {
            if (Instance.actualMoveCoroutine != null) {
                Instance.StopCoroutine(Instance.actualMoveCoroutine);
            }
            if (Instance.actualRotationCoroutine != null) {
                Instance.StopCoroutine(Instance.actualRotationCoroutine);
            }
            Instance.actualMoveCoroutine = Instance.MoveToPositionCoroutine(position, rotation, timeInSeconds, easeInOut, cameraTilt, withoutUI);
            Instance.StartCoroutine(Instance.actualMoveCoroutine);
        } else {
            if (position.HasValue) {
                Instance.transform.position = position.Value;
            }
            if (rotation.HasValue) {
                Instance.transform.rotation = rotation.Value;
            }
        }
    }
    /// <summary>
    /// Pops the most recently stored view (last in, first out) and glides back to it, including its
    /// camera tilt. With an empty stack it only stops following.
    /// </summary>
    public static void MoveToStoredPosition(float time, bool withoutUI = false) {
        StopFollowing();
        if (Instance.storedPosition.Count > 0) {
            MoveToPoint(Instance.storedPosition[Instance.storedPosition.Count - 1], Instance.storedRotation[Instance.storedRotation.Count - 1], time, true, Instance.storedCameraTilt[Instance.storedCameraTilt.Count - 1], withoutUI);
            Instance.storedPosition.RemoveAt(Instance.storedPosition.Count - 1);
            Instance.storedRotation.RemoveAt(Instance.storedRotation.Count - 1);
            Instance.storedCameraTilt.RemoveAt(Instance.storedCameraTilt.Count - 1);
        }
    }

    /// <summary>
    /// Casts from the camera along its forward direction. It returns false, with a default hit,
    /// when the mask is empty or nothing is struck.
    /// </summary>
    public static bool RayCastToGround(out RaycastHit raycastHit) {
        raycastHit = new RaycastHit();
        if (!string.IsNullOrEmpty(Instance.raycastMask)) {
            int layerMask = 1 << LayerMask.NameToLayer(Instance.raycastMask);
            if (Physics.Raycast(GameCamera.transform.position, GameCamera.transform.forward, out raycastHit, Mathf.Infinity, layerMask)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts an endless orbit about the world up axis through `position` at `speed` degrees per
    /// second. Any earlier orbit is replaced, and the new one keeps running until it is stopped.
    /// </summary>
    public static void RotateAround(float speed, Vector3 position) {
        StopFollowing();
        if (Instance.actualRotationCoroutine != null) {
            Instance.StopCoroutine(Instance.actualRotationCoroutine);
        }
        Instance.actualRotationCoroutine = Instance.RotateAroundCoroutine(speed, position);
        Instance.StartCoroutine(Instance.actualRotationCoroutine);
    }
    public static void StopRotating() {
        Instance.StopCoroutine(Instance.actualRotationCoroutine);
    }
    /// <summary>
    /// Enables or disables the camera controls.
    /// </summary>
    public static void SetActive(bool state) {
        // Removing a handler before adding it keeps each handler subscribed at most once.
        if (state && !Instance.isActive) {
            // Subscribing to input managers events
            InputManager.Move -= Instance.Move;
            InputManager.Move += Instance.Move;
            InputManager.Zoom -= Instance.Zoom;
            InputManager.Zoom += Instance.Zoom;
            InputManager.Rotate -= Instance.Rotate;
            InputManager.Rotate += Instance.Rotate;
        } else if (!state && Instance.isActive) {
            // Ensure release is called.
            Instance.Release(new Vector3());
            // Unsubscribing from input managers events
            InputManager.Move -= Instance.Move;
            InputManager.Zoom -= Instance.Zoom;
            InputManager.Rotate -= Instance.Rotate;
        }
        Instance.isActive = state;
    }
    /// <summary>
    /// Does nothing unless a follow coroutine is stored. Otherwise it also switches input back on.
    /// </summary>
    public static void StopFollowing() {
        if (Instance.actualFollowCoroutine != null) {
            Instance.StopCoroutine(Instance.actualFollowCoroutine);
            Instance.actualFollowCoroutine = null;
            SetActive(true);
            Instance.isFollowing = false;
        }
    }
    public static void StopMovement() {
        // Halts every coroutine on this component, including fade-outs, orbits and zoom tweens,
        // not only the tracked ones.
        Instance.StopAllCoroutines();
        if (Instance.actualMoveCoroutine != null) {
            Instance.StopCoroutine(Instance.actualMoveCoroutine);
            if (MoveRoutineRuns) {
                // An interrupted glide never reaches its own end, so restore input and state here.
                SetActive(true);
                Instance.isInAction = false;
                MoveRoutineRuns = false;
            }
        }
        if (Instance.actualRotationCoroutine != null) {
            Instance.StopCoroutine(Instance.actualRotationCoroutine);
        }
        // `StopAllCoroutines` also stopped the follow loop, so the stored enumerator is handed
        // back to Unity to carry on following.
        if (Instance.actualFollowCoroutine != null) {
            Instance.StartCoroutine(Instance.actualFollowCoroutine);
        }
    }

    /// <summary>
    /// Pushes the current pose and camera pitch onto the three stacks and saves the zoom value,
    /// which `GetCurrentZoomCurveValue` later returns.
    /// </summary>
    public static void StorePosition() {
        Instance.storedPosition.Add(Instance.transform.position);
        Instance.storedRotation.Add(Instance.transform.rotation);
        Instance.storedCameraTilt.Add(Instance.gameCamera.transform.localEulerAngles.x);
        Instance.ZoomCurveValueSave = Instance.currentZoomCurveValue;
    }
    /// <summary>
    /// Positive delta raises the zoom value. `ZoomOut` below negates the delta to lower it.
    /// </summary>
    public void ZoomIn(float deltaTime) {
        Zoom(deltaTime, true);
    }
    public void ZoomOut(float deltaTime) {
        Zoom(deltaTime * -1, true);
    }


    /// <summary>
    /// Sets the singleton and the static tracking event before any other component's `Start` can
    /// use them. It also sets pin visibility and the zoom value from the starting height.
    /// </summary>
    void Awake() {
        CameraManager.Instance = this;
        CameraManager.OnTrackingEnd = new UnityEngine.Events.UnityEvent();
        storedPosition = new List<Vector3>();
        storedRotation = new List<Quaternion>();
        storedCameraTilt = new List<float>();
        CheckCameraHeight();
        currentZoomCurveValue = GetCurrentZoomCurveValue();
    }

    /// <summary>
    /// Drift after a drag ends. The per-frame decrement is fixed once from the first frame's
    /// `deltaTime`. For example, a speed of 30 gives a divisor of 3, clamped to 2, so at a
    /// `deltaTime` of 0.0167 the step is 0.25 and the drift lasts about 120 frames.
    /// </summary>
    IEnumerator CameraMovementFadeOut() {
        float speed = lastMovementSpeed;
        float stepModificator = (lastMovementSpeed / 10f);
        stepModificator = stepModificator > 0.5f ? stepModificator : 0.5f;
        stepModificator = stepModificator > 2f ? 2f : stepModificator;
        float step = speed * Time.deltaTime / stepModificator;
        Vector3 direction = lastMovementDirection.normalized;
        while (speed > 0) {
            // Check if user released.
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
                speed = 0;
                lastMovementDirection = Vector3.zero;
                lastMovementSpeed = 0;
                break;
            }
            speed -= step;
            // Translates in the rig's local space, so the drift follows the rig's current yaw. The
            // 0.006 factor scales the remaining speed into a per-frame distance.
            transform.Translate(new Vector3(direction.x * speed * 0.006f, 0, direction.z * speed * 0.006f));
            CheckForMoveArea();
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }

    /// <summary>
    /// Step is half-frame-time scaled and capped at 0.075, and is computed before the angle is
    /// clamped to ±5. For example, an angle of 8 at a `deltaTime` of 0.02 gives a step of 0.32,
    /// capped to 0.075, and the angle clamped to 5 then takes about 67 frames to reach 0.
    /// </summary>
    IEnumerator CameraRotationFadeOut() {
        float step = Mathf.Abs(lastRotationAngle * Time.deltaTime) * 2;
        step = step > 0.075f ? 0.075f : step;
        lastRotationAngle = lastRotationAngle < -5 ? -5 : lastRotationAngle > 5 ? 5 : lastRotationAngle;
        while (lastRotationAngle != 0) {
            // Check if user released.
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
                lastRotationAngle = 0;
                break;
            }
            // The angle moves toward 0 and snaps to exactly 0 instead of crossing it, which is
            // what ends the loop.
            if (lastRotationAngle < 0) {
                lastRotationAngle += step;
                if (lastRotationAngle > 0) {
                    lastRotationAngle = 0;
                }
            } else {
                lastRotationAngle -= step;
                if (lastRotationAngle < 0) {
                    lastRotationAngle = 0;
                }
            }
            transform.RotateAround(lastRotationPoint, lastRotationAxis, lastRotationAngle);
            CheckForMoveArea();
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }

    /// <summary>
    /// Takes the ground point at the centre of view, or the rig position when there is no mask, and
    /// moves the rig horizontally until that point is inside `moveArea`. For example, a hit at x =
    /// 104 with `xMax` = 100 shifts the rig by -4 in x. A missed ray leaves the rig where it is.
    /// </summary>
    void CheckForMoveArea() {
        if (moveArea == new Rect()) {
            return;
        }
        Vector3? position = null;
        if (!string.IsNullOrEmpty(raycastMask)) {
            /* Raycast towards ground, based on camera characteristics and position. 
             * Cast to Terrain dynamic, because we are working with multiple Islands.*/
            RaycastHit raycastHit;
            int layerMask = 1 << LayerMask.NameToLayer(raycastMask);
            if (Physics.Raycast(GameCamera.transform.position, GameCamera.transform.forward, out raycastHit, Mathf.Infinity, layerMask)) {
                position = raycastHit.point;
            }
        } else {
            position = transform.position; // Just use zero plane as default.
        }
        if (!position.HasValue) {
            return;
        }
        // Need to adjust?
        if (position.Value.x < moveArea.xMin) {
            transform.position += new Vector3(moveArea.xMin - position.Value.x, 0, 0);
        }
        if (position.Value.x > moveArea.xMax) {
            transform.position += new Vector3(moveArea.xMax - position.Value.x, 0, 0);
        }
        if (position.Value.z < moveArea.yMin) {
            transform.position += new Vector3(0, 0, moveArea.yMin - position.Value.z);
        }
        if (position.Value.z > moveArea.yMax) {
            transform.position += new Vector3(0, 0, moveArea.yMax - position.Value.z);
        }
    }

    /// <summary>
    /// Runs only while the cache is empty. It walks in unit forward steps down to `zoomMin` and
    /// back up to `zoomMax`, then samples the line from top to bottom in 1/1000 of its length. That
    /// gives about 1000 points, with index 0 highest. The walks end only if the camera's forward
    /// direction points downward.
    /// </summary>
    void ComputeZoomPoints() {
        if (currentPoints.Count == 0) {
            Vector3 minPos = transform.position;
            while (minPos.y > zoomMin) {
                minPos += GameCamera.transform.forward;
            }
            Vector3 maxPos = transform.position;
            while (maxPos.y < Instance.zoomMax) {
                maxPos -= GameCamera.transform.forward;
            }
            float distance = Vector3.Distance(minPos, maxPos);
            Vector3 iterationPos = maxPos;
            int iterationSteps = 1000;
            while (iterationPos.y > zoomMin) {
                iterationPos += GameCamera.transform.forward.normalized * (distance/iterationSteps);
                if (iterationPos.y > zoomMin) {
                    currentPoints.Add(iterationPos);
                }
            }
        }
    }

    /// <summary>
    /// Runs until the target is destroyed. Each frame it places the rig `distance` away along the
    /// camera's pitch, at the fixed `height`. For example, a pitch of 55 gives a zenith of 35 and
    /// sin 35 ≈ 0.574, so a distance of 20 puts the rig about 11.5 units from the target
    /// horizontally.
    /// </summary>
    IEnumerator FollowTargetCoroutine(Transform target, float distance, float height, float speed = 5f, bool lerping = true) {
        while (target != null) {
            yield return new WaitForEndOfFrame();
            // Convert the angle between the cameraPos and the team to a
            // Zenith and Azimuth.
            float zenithAngle = 90 - GameCamera.transform.localRotation.eulerAngles.x;
            float azimuthAngle = 0;
            angle = this.transform.rotation.eulerAngles.y % 360;
            // Rig yaw is snapped into four quadrants. Yaw in 225–315 falls through and keeps an
            // azimuth of 0, which places the rig on the +x side. Yaw 0 gives 270, which places it
            // on the −z side of the target.
            if (angle >= 135 && angle <= 225) {
                azimuthAngle = 90f;
            } else if (angle <= 45 || angle >= 315) {
                azimuthAngle = 270f;
            } else if (angle >= 45 && angle <= 135) {
                azimuthAngle = 180f;
            }
            Vector3 dest;
            dest.x = distance * Mathf.Sin(zenithAngle * Mathf.Deg2Rad) * Mathf.Cos(azimuthAngle * Mathf.Deg2Rad) + target.position.x;
            dest.y = height;
            dest.z = distance * Mathf.Sin(zenithAngle * Mathf.Deg2Rad) * Mathf.Sin(azimuthAngle * Mathf.Deg2Rad) + target.position.z;
            // A smooth time of 1/speed means a speed of 5 settles in about 0.2 seconds. The island
            // clamp below applies to both branches.
            transform.position = lerping ? Vector3.SmoothDamp(this.transform.position, dest, ref followVelocity, 1/speed) : dest;
            transform.position = ClampPositionToIsland(this.transform.position);
        }
    }

    /// <summary>
    /// Panning gets faster as the rig gets higher. For example, with `zoomMin` 10, `zoomMax` 100
    /// and height 55, the result is (45/100 + 1) = 1.45 times `moveSensitivity`.
    /// </summary>
    float GetMoveSpeed() {
        float heightModifier = ((transform.position.y-zoomMin)/zoomMax)+1;
        heightModifier *= moveSensitivity;
        return heightModifier;
    }
    // Delete the last Touch /Mouse Position
    void InputManagerOnRelease(Vector3 pos) {
        lastClickedObject = null;
    }


    /// <summary>
    /// Drag handler. The first call of a drag only records the pointer. Later calls move the rig
    /// opposite to the pointer delta in local x/z, so the ground appears to follow the finger.
    /// </summary>
    void Move(Vector3 pos) {
        StopFollowing();
        if (!isActive) {
            return;
        }
        currentPoints.Clear();
        
        // First click?
        if (lastPosition.HasValue) {
            // Tells the input layer that this gesture is a drag and not a click.
            InputManager.IgnoreClicks = true;
            isInAction = true;
            transform.Translate((lastPosition.Value.x - pos.x) * GetMoveSpeed(), 0, (lastPosition.Value.y - pos.y) * GetMoveSpeed());
			transform.position = ClampPositionToIsland(this.transform.position);
            // Check move area and reset to previous position if required.
            if (Vector3.Distance(lastPosition.Value, pos) > 1) {
                lastMovementDirection = new Vector3(lastPosition.Value.x - pos.x, 0, lastPosition.Value.y - pos.y);
                lastMovementSpeed = Vector3.Distance(lastPosition.Value, pos);
                lastMovementTime = Time.time;
            }
            CheckForMoveArea();
        }
        lastPosition = pos;
    }

	/// <summary>
	/// `IslandExtends` is read as [min x, max x, min z, max z]. Height is never changed.
	/// </summary>
	Vector3 ClampPositionToIsland(Vector3 position) {
		if (position.x < GridManagerV2.IslandExtends[0]) {
			position.x = GridManagerV2.IslandExtends[0];
		} else if (position.x > GridManagerV2.IslandExtends[1]) {
			position.x = GridManagerV2.IslandExtends[1];
		}
		if (position.z < GridManagerV2.IslandExtends[2]) {
			position.z = GridManagerV2.IslandExtends[2];
		} else if (position.z > GridManagerV2.IslandExtends[3]) {
			position.z = GridManagerV2.IslandExtends[3];
		}
		return position;
	}

    // This function moves the camera by its position.
    IEnumerator MoveToPositionCoroutine(Vector3? position, Quaternion? rotation, float time, bool easeInOut, float cameraTilt, bool withoutUI = false) {
        // Switches input off for the whole glide. The tail of this method, or `StopMovement` if
        // the glide is cut short, switches it back on.
        MoveRoutineRuns = true;
        SetActive(false);

        float timer = 0;
        // Linear speeds used only when `easeInOut` is false. They cover the full distance or angle
        // in `time` seconds.
        float speed = Vector3.Distance(transform.position, position.HasValue ? position.Value : transform.position) / time;
        float rotationSpeed = Quaternion.Angle(transform.rotation, rotation.HasValue ? rotation.Value : transform.rotation) / time;

        var x_axeRotationCurve = new AnimationCurve();
        var y_axeRotationCurve = new AnimationCurve();
        var z_axeRotationCurve = new AnimationCurve();
        var w_axeRotationCurve = new AnimationCurve();
        if (rotation.HasValue) {
            // `RotateTowards` with the full angle as its limit returns the target rotation, so
            // each curve eases one quaternion component from its current value to the target's.
            x_axeRotationCurve = AnimationCurve.EaseInOut(0, transform.rotation.x, time, (Quaternion.RotateTowards(transform.rotation, rotation.Value, Quaternion.Angle(transform.rotation, rotation.Value))).x);
            y_axeRotationCurve = AnimationCurve.EaseInOut(0, transform.rotation.y, time, (Quaternion.RotateTowards(transform.rotation, rotation.Value, Quaternion.Angle(transform.rotation, rotation.Value))).y);
            z_axeRotationCurve = AnimationCurve.EaseInOut(0, transform.rotation.z, time, (Quaternion.RotateTowards(transform.rotation, rotation.Value, Quaternion.Angle(transform.rotation, rotation.Value))).z);
            w_axeRotationCurve = AnimationCurve.EaseInOut(0, transform.rotation.w, time, (Quaternion.RotateTowards(transform.rotation, rotation.Value, Quaternion.Angle(transform.rotation, rotation.Value))).w);
        }

        var x_axeMovementCurve = new AnimationCurve();
        var y_axeMovementCurve = new AnimationCurve();
        var z_axeMovementCurve = new AnimationCurve();
        if (position.HasValue) {
            x_axeMovementCurve = AnimationCurve.EaseInOut(0, transform.position.x, time, position.Value.x);
            y_axeMovementCurve = AnimationCurve.EaseInOut(0, transform.position.y, time, position.Value.y);
            z_axeMovementCurve = AnimationCurve.EaseInOut(0, transform.position.z, time, position.Value.z);
        }

        // Tilt eases to `cameraTilt` on every glide, even when both position and rotation are
        // null.
        var cameraTiltCurve = AnimationCurve.EaseInOut(0, gameCamera.transform.localEulerAngles.x, time, cameraTilt);

        while (timer < time) {
            timer += Time.deltaTime;
            if (rotation.HasValue) {
                isInAction = true;
                if (easeInOut) {
                    transform.rotation = new Quaternion(x_axeRotationCurve.Evaluate(timer), y_axeRotationCurve.Evaluate(timer), z_axeRotationCurve.Evaluate(timer), w_axeRotationCurve.Evaluate(timer));

                } else {
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation.Value, rotationSpeed * Time.deltaTime);
                }
            }
            if (position.HasValue) {
                isInAction = true;
                if (easeInOut) {
                    transform.position = new Vector3(x_axeMovementCurve.Evaluate(timer), y_axeMovementCurve.Evaluate(timer), z_axeMovementCurve.Evaluate(timer));
                } else {
                    transform.position = Vector3.MoveTowards(transform.position, position.Value, speed * Time.deltaTime);
                }
            }
            gameCamera.transform.localEulerAngles = new Vector3(cameraTiltCurve.Evaluate(timer), gameCamera.transform.localEulerAngles.y, gameCamera.transform.localEulerAngles.z);

            yield return new WaitForEndOfFrame();
        }
        // Listeners fire only when a glide runs to the end. They are cleared afterwards so each
        // registration fires once.
        if (OnTrackingEnd != null) {
            OnTrackingEnd.Invoke();
            OnTrackingEnd.RemoveAllListeners();
        }

        if (withoutUI) {
            currentZoomCurveValue = GetCurrentZoomCurveValue();
        }

        // May reset the view to its default pose before input is switched back on.
        CheckCameraPositionRotation();

        SetActive(true);
        isInAction = false;
        MoveRoutineRuns = false;

    }

    /// <summary>
    /// Skipped while any window is open. Otherwise, if the camera pitch differs from 55°, it levels
    /// the rig (keeping yaw), sets pitch 55 and height 55, and empties the saved-view stack, the
    /// window queue and the blur. At a pitch already of 55° it changes nothing.
    /// </summary>
    void CheckCameraPositionRotation() {
        if (WindowManager.Instance.ActiveWindows.Count > 0) {
            return;
        }
        Vector3 testAngle = new Vector3(55, 0, 0);
        if (this.gameCamera.transform.localRotation != Quaternion.Euler(testAngle)) {
            this.gameCamera.transform.localRotation = Quaternion.Euler(testAngle);
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
        } else {
            return;
        }
        transform.position = new Vector3(transform.position.x, 55, transform.position.z);
        storedPosition.Clear();
        storedRotation.Clear();
        storedCameraTilt.Clear();
        WindowManager.ClearQueue();
        CameraBlur.DisableBlur();
    }
    /// <summary>
    /// Also empties the zoom path so it is rebuilt at the next zoom. It returns 1 only when the rig
    /// height equals `zoomMin` exactly.
    /// </summary>
    float GetCurrentZoomCurveValue() {
        currentPoints.Clear();
        if (zoomMin == transform.position.y) {
            return 1.0f;
        }
        return ZoomCurveValueSave;
    }

    /// <summary>
    /// Unhooks the input handlers so the static `InputManager` events no longer point at a
    /// destroyed component.
    /// </summary>
    void OnDestroy() {
        SetActive(false);
    }
    /// <summary>
    /// A zero `pos` marks a forced release from `SetActive(false)` and never starts a drift. A fade
    /// runs only if the last motion is under 0.2 s old: motion at t = 10.0 drifts on a release at
    /// 10.15 but not at 10.3.
    /// </summary>
    public void Release(Vector3 pos) {
        if (pos != new Vector3()) {
            // Check if user was scrolling or rotating with enough velocity so that it needs to be slowed graciously.
            if (lastMovementDirection != Vector3.zero && lastMovementTime > Time.time - 0.2f) {
                StartCoroutine(CameraMovementFadeOut());
            }
            if (lastRotationAngle != 0 && lastRotationTime > Time.time - 0.2f) {
                StartCoroutine(CameraRotationFadeOut());
            }
        }
        lastPosition = null;
        isInAction = false;
    }

    /// <summary>
    /// Orbits the rig about world up through the ground point at the centre of view, by `factor`
    /// times `rotationSensitivity` degrees, and records that step for the fade-out. Without a mask,
    /// the rig spins in place and nothing is recorded.
    /// </summary>
    void Rotate(float factor, bool unused) {
        StopFollowing();
        if (!isActive) {
            return;
        }
        currentPoints.Clear();
        // Rotate along the point where the center of the camera currently points towards.
        if (!string.IsNullOrEmpty(raycastMask)) {
            RaycastHit raycastHit;
            int layerMask = 1 << LayerMask.NameToLayer(raycastMask);
            if (Physics.Raycast(GameCamera.transform.position, GameCamera.transform.forward, out raycastHit, Mathf.Infinity, layerMask)) {
                isInAction = true;
                transform.RotateAround(raycastHit.point, new Vector3(0, 1, 0), factor * rotationSensitivity);
                lastRotationPoint = raycastHit.point;
                lastRotationAxis = new Vector3(0, 1, 0);
                lastRotationAngle = factor * rotationSensitivity;
                lastRotationTime = Time.time;
                // End
                CheckForMoveArea();
            }
        } else {
            // Just rotate around own position.
            isInAction = true;
            transform.RotateAround(transform.position, new Vector3(0, 1, 0), factor * rotationSensitivity);
        }
    }

    /// <summary>
    /// Never finishes by itself and only advances while input is active. It ends only through
    /// `StopCoroutine` or `StopAllCoroutines`.
    /// </summary>
    IEnumerator RotateAroundCoroutine(float speed, Vector3 position) {
        while (true) {
            if (isActive) {
                isInAction = true;
                transform.RotateAround(position, new Vector3(0, 1, 0), speed * Time.deltaTime);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Subscribed once here and never unsubscribed in this file. Removing before adding guards
    /// against a duplicate.
    /// </summary>
    void Start() {
        // Subscribing to input managers events
        InputManager.Release -= InputManagerOnRelease;
        InputManager.Release += InputManagerOnRelease;
        SetActive(true);
    }
    /// <summary>
    /// Smooth zooms towards ground, or up, to the max.
    /// </summary>
    /// <param name="factor">Positive numbers zoom away, until 10 is reached. Negative factors zooms towards ground, until -10 is reached.</param>
    void Zoom(float factor, bool smoothZoom = false) { 
        // Steps the zoom value by 0.006 per unit of factor, with the factor clamped to ±10, so at
        // most 0.06 per call. The rounding can cancel small steps: 0.57 plus 0.5 × 0.006 is 0.573,
        // which rounds back to 0.57.
        StopFollowing();

        if (!isActive) {
            return;
        }

        if (factor > 10) {
            factor = 10;
        }
        if (factor < -10) {
            factor = -10;
        }
        smoothZoom = false;
        ComputeZoomPoints();

        currentZoomCurveValue += factor * 0.006f;
        currentZoomCurveValue = currentZoomCurveValue < 0 ? 0 : currentZoomCurveValue > 1 ? 1 : currentZoomCurveValue;
        currentZoomCurveValue = (float)Math.Round(currentZoomCurveValue, 2);
        // At either end of the range the camera does not move, but `OnCameraZoomed` still fires
        // below.
        if (currentZoomCurveValue > 0 && currentZoomCurveValue < 1) {
            isInAction = true;
            // Simple approach.
            if (smoothZoom) {
                Vector3 fromZoom;
                Vector3 toZoom;
                if (zoomCoRoutine != null) {
                    fromZoom = transform.position;
                    toZoom = new Vector3(fromZoom.x, zoomCurve.Evaluate(currentZoomCurveValue), fromZoom.z);
                    if (toZoom.y > zoomMax || toZoom.y < zoomMin) { // Break
                        return;
                    }
                    StopCoroutine(zoomCoRoutine);
                } else {
                    fromZoom = transform.position;
                    toZoom = new Vector3(fromZoom.x, zoomCurve.Evaluate(currentZoomCurveValue), fromZoom.z);
                }
                lastZoomToPosition = toZoom;
                zoomCoRoutine = StartCoroutine(ZoomCoroutine(fromZoom, toZoom, 0.5f));
            } else {
                // Index into currentPoints: the zoom curve value times 1000, rounded up
                int targetZpos = Mathf.CeilToInt(zoomCurve.Evaluate(currentZoomCurveValue)*1000);

                // Indexes outside the cached path are ignored, which leaves the position as it was
                // while the tilt is still applied.
                if (targetZpos >= 0 && targetZpos <= currentPoints.Count-1) {
                    transform.position = currentPoints[targetZpos];
                }
                float tilt = tiltCurve.Evaluate(currentZoomCurveValue) * 100;
                gameCamera.transform.localEulerAngles = new Vector3(tilt, gameCamera.transform.localEulerAngles.y, gameCamera.transform.localEulerAngles.z);
            }
        }
        if (OnCameraZoomed != null)
            OnCameraZoomed();
    }

    /// <summary>
    /// Compares only the rig's world height against the threshold.
    /// </summary>
    void CheckCameraHeight() {
        if (transform.position.y > cameraHeightEventThreshold) {
            PinManager.HideAllPins();
        } else {
            PinManager.ShowAllPins();
        }
    }

    /// <summary>
    /// Eases out along a quarter sine wave. Clamping the timer makes the last frame land exactly on
    /// `toZoom` before the handle is cleared.
    /// </summary>
    IEnumerator ZoomCoroutine(Vector3 fromZoom, Vector3 toZoom, float duration) {
        lastRotationAngle = 0;
        float timer = 0;
        while (timer < duration) {
            timer += Time.deltaTime;
            if (timer > duration) {
                timer = duration;
            }
            transform.position = Vector3.Lerp(fromZoom, toZoom, Mathf.Sin((timer/duration) * Mathf.PI * 0.5f));
            yield return new WaitForEndOfFrame();
        }
        zoomCoRoutine = null;
    }


}
