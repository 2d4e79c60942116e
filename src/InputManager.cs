using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// This whole class just handles the input logic of the game.
/// </summary>
public class InputManager : MonoBehaviour
{
    #region DELEGATES

    /// <summary>
    /// A basic click is triggered (clicked and released a button at the same position).
    /// </summary>
    /// <param name="pos">The position of the click/touch.</param>
    public delegate void ClickAction(Vector3 pos);

    /// <summary>
    /// The zoom value by the MouseWheel is changed.
    /// </summary>
    /// <param name="wheelValue">The value of the MouseWheel.</param>
    public delegate void MouseWheelAction(float wheelValue);

    /// <summary>
    /// The camera shall zoom.
    /// </summary>
    /// <param name="factor">The zoom amount.</param>
    /// <param name="smoothZoom">If the zoom shall be smooth or instant. Default = false.</param>
    public delegate void ZoomAction(float factor, bool smoothZoom = false);

    #endregion

    #region ACTIONS
    /// <summary>
    /// The camera shall zoom. Subscribe to execute something when the camera shall zoom.
    /// </summary>
    public static event ZoomAction Zoom;

    /// <summary>
    /// The camera shall rotate. Subscribe to execute something when the camera shall rotate.
    /// </summary>
    public static event ZoomAction Rotate;

    /// <summary>
    /// A basic click is triggered (clicked and released a button at the same position). Subscribe to execute something when this event is triggered.
    /// </summary>
    public static event ClickAction Click;
    
    /// <summary>
    /// The zoom value by the MouseWheel is changed. Subscribe to execute something when this event is triggered.
    /// </summary>
    public static event MouseWheelAction MouseWheel;

    /// <summary>
    /// Everything is moved to this position in the next frame. Subscribe to execute something when this event is triggered.
    /// </summary>
    public static event ClickAction Move;

    /// <summary>
    /// A button was pressed. Subscribe to execute something when this event is triggered.
    /// </summary>
    public static event ClickAction Press;

    /// <summary>
    /// A button is hold. Subscribe to execute something when this event is triggered.
    /// </summary>
    public static event ClickAction Hold;

    /// <summary>
    /// A button was released. Subscribe to execute something when this event is triggered.
    /// </summary>
    public static event ClickAction Release;
    #endregion
    #region PROPERTIES
    /// <summary>
    /// Returns the last registered position of the input. Can be used to set a position update in a own MonoBehaviour.
    /// </summary>
    public static Vector3 LastPosition { get; private set; }

    /// <summary>
    /// By setting this property to true you can "swallow" a single click after one button release.
    /// </summary>
    public static bool IgnoreClicks { get; set; }
    enum TouchState
    {
        Move,
        Rotate,
        Zoom,
        None
    }
    TouchState touchState = TouchState.None;
    #endregion

    #region METHODS
    private float GetAngle(Vector2 pos1, Vector2 pos2)
    {
        var dif = pos1 - pos2;
        // Atan2 returns radians in -π..π, so this scales to degrees and shifts by 180 to give a
        // range of 0..360. For pos1 (0,0) and pos2 (1,0) the difference is (-1,0), Atan2 gives
        // 180° and the result is 360.
        float ret = Mathf.Atan2(dif.y, dif.x) * 57.29578F;
        ret += 180F;
        return ret;
    }
    
    /// <summary>
    /// This is called when ever a press action shall happen. It removes the IgnoreClicks property if this was set true.
    /// </summary>
    /// <param name="position">The position of the input.</param>
    private void AllowClicksAgain(Vector3 position)
    {
        if (IgnoreClicks)
            IgnoreClicks = false;
    }
    #endregion
    #region FIELDS
    private float angleLastFrame, distanceLastFrame;
    private int fullRotations;
    private float? singleTouchDistance;
    private Vector3? startPos;
    private int touchId;
    private const float MoveDistance = 20f;

    public static bool NoZooming;
    
    /// <summary>
    /// Counts the hovered objects that allow input.
    /// </summary>
    private int hoverCheck;
    /// <summary>
    /// Whether input is allowed in the current state.
    /// </summary>
    private bool allowInput;
    private bool overUI;

    #endregion
    #region UNITY_METHODS
    /// <summary>
    /// Called when the script instance is loaded.
    /// </summary>
    /// <summary>
    /// Called when the object is enabled, first right after Awake. Registers the click reset again
    /// after OnDisable removed it; removing the handler before adding it keeps it from being
    /// registered twice on the static event.
    /// </summary>
    private void OnEnable()
    {
        Press -= AllowClicksAgain;
        Press += AllowClicksAgain;
    }

    /// <summary>
    /// Called when the object is disabled. Removes all delegates.
    /// </summary>
    private void OnDisable()
	{
		Click = null;
		Hold = null;
		MouseWheel = null;
		Move = null;
		Press = null;
		Release = null;
        Rotate = null;
        Zoom = null;
	}

    /// <summary>
    /// Checks over which objects the pointer is right now.
    /// </summary>
    public void UIValidation()
    {
        hoverCheck = 0;
        PointerEventData pointerData = new PointerEventData(EventSystem.current) {position = Input.mousePosition};
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        
        for (int i = 0; i < results.Count; i++)
        {
            // Input counts as allowed only if every raycast hit is tagged AllowInput. With no
            // hits, the counts are both zero and input is allowed.
            if (results[i].gameObject.tag == "AllowInput")
                hoverCheck++;
            //Only two conditions where NoInput is allowed for "some" buttons:
            if (results[i].gameObject.GetComponent<Pin>() != null || results[i].gameObject.GetComponentInParent<DecoPin>() != null)
                NoZooming = true;
        }
        
        // NoZooming is set here but never cleared in this class.
        if (hoverCheck == results.Count)
            allowInput = true;
        else
            allowInput = false;
    }

    /// <summary>
    /// Unity call for every frame.
    /// </summary>
    private void Update()
    {
        // This release is forwarded to the camera before the window and UI checks, so a camera
        // action can still end while those checks would block other input.
        if (CameraManager.IsInAction && Input.GetMouseButtonUp(0))
        {
            CameraManager.Instance.Release(Input.mousePosition);
        }
        UIValidation();

        // While a window is open or the camera is moving, no input events are raised. A button
        // release still resets touchState so the next press starts cleanly.
        if (WindowManager.IsAnyWindowOpen() || CameraManager.MoveRoutineRuns || !allowInput || FellieManager.Summoning)
        {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                touchState = TouchState.None;
                startPos = null;
            }
            return;
        }

        if(!Input.touchSupported)
        {
            LastPosition = Input.mousePosition;
            // While a pinch zoom is active, left-button handling is skipped. This branch and the
            // right-button branch below are exclusive per frame, and the right button cannot
            // rotate during a drag.
            if (touchState != TouchState.Zoom && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))		
            {
                // Press and Click are suppressed while the pointer is over a UI element. Release
                // still fires so that listeners can end whatever they started.
                if (touchState == TouchState.None && Input.GetMouseButtonDown(0))
                {
                    startPos = Input.mousePosition;
                    if (Press != null && !EventSystem.current.IsPointerOverGameObject(-1))
                        Press(Input.mousePosition);
                }
                else if (touchState == TouchState.None && Input.GetMouseButtonUp(0))
                {
                    if (Click != null && !IgnoreClicks && !EventSystem.current.IsPointerOverGameObject(-1))
                        Click(Input.mousePosition);
                    if (Release != null && !IgnoreClicks)
                        Release(Input.mousePosition);
                    startPos = null;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    if (Release != null && !IgnoreClicks)
                        Release(Input.mousePosition);
                    touchState = TouchState.None;
                    startPos = null;
                }
                else if (touchState == TouchState.None && startPos.HasValue && Vector3.Distance(startPos.Value,Input.mousePosition) > MoveDistance || touchState == TouchState.Move)
                {
                    if (Move != null)
                        Move(Input.mousePosition);
                    touchState = TouchState.Move;
                }
                if (Input.GetMouseButton(0))
                {
                    if (Hold != null)
                        Hold(Input.mousePosition);
                }
            }
            else if (touchState != TouchState.Move && (Input.GetMouseButton(1) || Input.GetMouseButtonUp(1)))
            {
                if (Input.GetMouseButtonDown(1))
                {
                    touchState = TouchState.Rotate;
                    startPos = Input.mousePosition;
                }
                else if(Input.GetMouseButton(1) && startPos.HasValue)
                {
                    // The anchor moves to the current position every frame, so each Rotate call
                    // gets only this frame's horizontal delta. Negated and scaled, a 10 px drag to
                    // the right gives Rotate(2).
                    var delta = startPos.Value - Input.mousePosition;
                    if (Rotate != null)
                        Rotate(delta.x * -0.2f);
                    startPos = Input.mousePosition;
                }
                else if (Input.GetMouseButtonUp(1))
                {
                    if (Release != null && !IgnoreClicks)
                        Release(Input.mousePosition);
                    startPos = null;
                    touchState = TouchState.None;
                }
            }
            // The scroll delta is scaled by 100 and sent both as a raw wheel value and as a smooth
            // zoom request.
            if (Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0f)
            {
                if (MouseWheel != null)
                    MouseWheel(Input.GetAxis("Mouse ScrollWheel") * 100);
                if (Zoom != null)
                    Zoom(Input.GetAxis("Mouse ScrollWheel") * 100, true);
            }
        }
        else
        {
            if (Input.touchCount == 1)
            {
                touchId = Input.GetTouch(0).fingerId;
                // The first frame of a single touch starts the count at 0. Later frames add the
                // distance from LastPosition, which may still hold a position from the two-finger
                // branch or from before the touch began.
                singleTouchDistance = singleTouchDistance.HasValue ? singleTouchDistance + Vector2.Distance(Input.GetTouch(0).position, LastPosition) : 0f;
                LastPosition = Input.GetTouch(0).position;

                // A drag needs more than MoveDistance pixels summed over the frames of this touch,
                // not just in one frame. Below that, the Moved phase falls through to the Hold
                // branch.
                if (Input.GetTouch(0).phase == TouchPhase.Moved && singleTouchDistance > MoveDistance)
                {
                    if (Move != null)
                        Move(LastPosition);
                    touchState = TouchState.Move;
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended && touchState == TouchState.None)
                {
                    singleTouchDistance = null;
                    if (Click != null && !IgnoreClicks && !overUI)
                        Click(Input.GetTouch(0).position);
                    if (Release != null)
                    {
                        if (!IgnoreClicks)
                            Release(LastPosition);
                        CameraManager.Instance.Release(LastPosition);
                    }
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    singleTouchDistance = null;
                    if (Release != null)
                    {
                        if (!IgnoreClicks)
                            Release(LastPosition);
                        CameraManager.Instance.Release(LastPosition);
                    }
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Stationary || (Input.GetTouch(0).phase == TouchPhase.Moved && (Input.GetTouch(0).deltaPosition.magnitude < MoveDistance)))
                {
                    
                    if (Hold != null)
                        Hold(LastPosition);
                }
                else if (Press != null && !EventSystem.current.IsPointerOverGameObject(touchId))
                {
                    Press(LastPosition);
                }
            }
            else if (Input.touchCount == 2)
            {
                // With two fingers down, the second finger's position is taken as the current
                // input position.
                LastPosition = Input.GetTouch(1).position;
                                
                // When either finger touches down, this frame only stores the baseline distance
                // and angle, so the first Moved frame does not jump.
                if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
                {
                    distanceLastFrame = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                    angleLastFrame = GetAngle(Input.GetTouch(0).position, Input.GetTouch(1).position);
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(1).phase == TouchPhase.Ended)
                {
                    if (Release != null)
                    {
                        if (!IgnoreClicks)
                            Release(Input.GetTouch(0).position);
                        CameraManager.Instance.Release(Input.GetTouch(0).position);
                    }
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
                {
                    touchState = TouchState.Zoom;
                    var distanceNew = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

                    //Zooming
                    if (Zoom != null)
                    {
                        // The pinch is sent as a zoom step per frame. Spreading the fingers by 50
                        // px gives a zoom of 5.
                        Zoom((distanceNew - distanceLastFrame) * 0.1f);
                    }
                    distanceLastFrame = distanceNew;

                    //Rotating
                    var angleNew = GetAngle(Input.GetTouch(0).position, Input.GetTouch(1).position);
                    // Both angles are lifted by the same count of full turns so the difference
                    // stays small across the 0/360 seam. Going from 350 to 10 degrees bumps
                    // fullRotations by one, so the new angle becomes 370 and the frame delta is
                    // +20 instead of -340.
                    var angleLastFrameLocallyModified = angleLastFrame + fullRotations * 360;
                    if (angleLastFrame > 270 && angleNew < 90) fullRotations++;
                    else if (angleLastFrame < 90 && angleNew > 270) fullRotations--;

                    var newAngle = angleNew + (fullRotations * 360);
                    var angleDelta = newAngle - angleLastFrameLocallyModified;
                    if (Rotate != null)
                        Rotate(angleDelta);
                    angleLastFrame = angleNew;
                }
            }
            else
            {
                // The turn counter and the gesture state only reset once no finger or more than
                // two are down, so a pinch keeps its wrap count while both fingers stay on the
                // screen.
                fullRotations = 0;
                touchState = TouchState.None;
            }
            overUI = EventSystem.current.IsPointerOverGameObject(touchId);
        }
    }
    #endregion
}
