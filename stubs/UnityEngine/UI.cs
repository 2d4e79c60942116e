// Stand-in for the Unity engine's UI part: canvases, graphics and controls that keep their state,
// hit testing by screen rectangles (GraphicRaycaster), and an EventSystem that turns the stand-in's
// mouse into pointer down, up and click events like the engine's standalone input module.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// EventSystem.Update reads a press or release and raycasts it through every GraphicRaycaster,
    /// whose hits come from screen corners that each root canvas lays out in Canvas.Drive. The hits
    /// are sorted, and ExecuteEvents sends the result to handlers such as Button and Toggle.
    /// PointerTarget, when set, decides which object a press reaches.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour, IEngineFrameStep, IEngineAdded
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        private Camera m_Camera;
        private bool m_OverrideSorting;
        private int m_SortingOrder;
        private float m_PlaneDistance = 100f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Drive(); } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; Drive(); } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; Drive(); } }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.gameObject.GetComponentInParent(typeof(Canvas), true) == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        /// <summary>
        /// This is always the whole screen, even for a canvas shown through a camera with a smaller
        /// viewport, where Unity gives that camera's pixel rectangle.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        // The camera through which the canvas is seen on screen; null when its world units are pixels.
        internal Camera ScreenCamera
        {
            get
            {
                Canvas root = rootCanvas;
                if (root.m_RenderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (root.m_RenderMode == RenderMode.ScreenSpaceCamera) return root.m_Camera;
                return root.m_Camera != null ? root.m_Camera : Camera.main;
            }
        }

        // A root canvas covers the screen: an overlay one at pixel coordinates, a camera one in front of its camera.
        internal void Drive()
        {
            if (gameObject == null || !(transform is RectTransform rt) || !isRootCanvas || m_RenderMode == RenderMode.WorldSpace) return;
            var size = new Vector2(Screen.width, Screen.height);
            Camera cam = m_Camera;
            if (m_RenderMode == RenderMode.ScreenSpaceOverlay || cam == null)
            {
                rt.DriveAsRoot(size, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), Quaternion.identity, 1f);
                return;
            }
            float worldHeight = cam.orthographic ? 2f * cam.orthographicSize
                : 2f * m_PlaneDistance * (float)Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            Transform ct = cam.transform;
            rt.DriveAsRoot(size, ct.position + ct.forward * m_PlaneDistance, ct.rotation, worldHeight / Screen.height);
        }

        void IEngineAdded.Added() { Drive(); }

        void IEngineFrameStep.FrameStep(float dt) { Drive(); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;
        private bool m_Interactable = true;
        private bool m_BlocksRaycasts = true;
        private bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    public sealed class CanvasRenderer : Component { }

    public sealed class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            var plane = new Plane(rect.rotation * new Vector3(0f, 0f, -1f), rect.position);
            if (!plane.Raycast(ray, out float enter)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
            return true;
        }
    }

    public sealed partial class RectTransform
    {
        /// <summary>Stand-in only: the screen point (pixels, origin bottom left) of the rectangle's centre, for aiming the pointer.</summary>
        public Vector2 GetScreenCenter()
        {
            var corners = new Vector3[4];
            GetScreenCorners(corners);
            return (Vector2)(corners[0] + corners[2]) * 0.5f;
        }

        // The four corners (bottom left, top left, top right, bottom right) in screen pixels; z is the
        // distance in front of the camera that shows them (0 on an overlay canvas).
        internal void GetScreenCorners(Vector3[] corners)
        {
            var canvas = (Canvas)gameObject.GetComponentInParent(typeof(Canvas), true);
            canvas?.rootCanvas.Drive();
            GetWorldCorners(corners);
            Camera cam = canvas?.ScreenCamera;
            if (cam == null) return;
            for (int i = 0; i < 4; i++) corners[i] = cam.WorldToScreenPoint(corners[i]);
        }

        internal static bool QuadContains(Vector3[] q, Vector2 p)
        {
            float area = Cross(q[2] - q[0], q[3] - q[1]);
            if (Mathf.Abs(area) < 1e-4f) return false;
            for (int i = 0; i < 4; i++)
            {
                Vector2 a = q[i], b = q[(i + 1) % 4];
                if (Cross(b - a, p - a) * area < 0f) return false;
            }
            return true;
        }

        private static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, so this data carries no currentInputModule or
        /// selectedObject as Unity's BaseEventData does.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public int pointerId { get; set; } = -1;
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public int sortingOrder;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T t)) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return s_PointerDownHandler; } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return s_PointerUpHandler; } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_PointerClickHandler; } }

        private static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(handler);
            }
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return Handlers<T>(go).Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            }
            return null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        /// <summary>
        /// Stand-in only: the object the player program clicks by name. While it is set, a press goes to
        /// it unless a hit covering the whole screen (a modal blocker) lies above it; hits that merely
        /// overlap it are skipped, since the stand-in has no real layout. The player clears it after the release.
        /// </summary>
        public static GameObject PointerTarget;

        [NonSerialized] private PointerEventData pressData;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>()) raycaster.Raycast(eventData, raycastResults);
            // Unity's comparer also weighs camera depth, sorting layer and hit distance; here only
            // the overlay flag, sortingOrder, the scene order of each raycaster's root object and
            // graphic depth decide.
            List<RaycastResult> sorted = raycastResults
                .OrderByDescending(r => r.module is GraphicRaycaster g && g.OnScreen ? 1 : 0)
                .ThenByDescending(r => r.sortingOrder)
                .ThenByDescending(r => Engine.RootIndex(r.module.transform.root))
                .ThenByDescending(r => r.depth)
                .ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        public bool IsPointerOverGameObject(int pointerId)
        {
            // Any set PointerTarget counts as over, and otherwise a fresh raycast at the mouse
            // decides; Unity instead asks the input module whether its last event for that pointer
            // hit something.
            if (PointerTarget != null) return true;
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition, pointerId = pointerId }, hits);
            return hits.Count > 0;
        }

        private void Update()
        {
            if (current != this) return;
            // Only the left mouse button is read, and only down, up and click are sent: no enter,
            // exit, drag, scroll or selection events, which Unity's standalone input module also
            // sends.
            if (Input.GetMouseButtonDown(0)) Press();
            if (Input.GetMouseButtonUp(0)) Release();
        }

        // The object under the pointer that receives its events (see PointerTarget).
        private GameObject Under(PointerEventData data)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            GameObject target = PointerTarget;
            if (target == null) return hits.Count > 0 ? hits[0].gameObject : null;
            foreach (RaycastResult hit in hits)
            {
                Transform h = hit.gameObject.transform;
                if (h.IsChildOf(target.transform) || target.transform.IsChildOf(h)) return target;
                if (CoversScreen(h as RectTransform)) return hit.gameObject;
            }
            return target;
        }

        private static bool CoversScreen(RectTransform rect)
        {
            if (rect == null) return false;
            var corners = new Vector3[4];
            rect.GetScreenCorners(corners);
            float w = Screen.width - 1f, h = Screen.height - 1f;
            return RectTransform.QuadContains(corners, new Vector2(1f, 1f)) && RectTransform.QuadContains(corners, new Vector2(w, 1f))
                && RectTransform.QuadContains(corners, new Vector2(1f, h)) && RectTransform.QuadContains(corners, new Vector2(w, h));
        }

        private void Press()
        {
            pressData = new PointerEventData(this) { position = Input.mousePosition };
            GameObject over = Under(pressData);
            if (over == null) return;
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, pressData, ExecuteEvents.pointerDownHandler);
            pressData.pointerPress = pressed != null ? pressed : ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
        }

        private void Release()
        {
            PointerEventData data = pressData;
            pressData = null;
            if (data == null || data.pointerPress == null) return;
            data.position = Input.mousePosition;
            GameObject pressed = data.pointerPress;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            GameObject over = Under(data);
            if (pressed != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == pressed)
            {
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
            }
            data.pointerPress = null;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;

        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;
        private Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial ?? (defaultMaterial = new Material { name = "Default UI Material" }); }
            set { m_Material = value; }
        }

        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest enabled canvas above this graphic.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Does nothing here; Unity marks layout, vertices and material for a rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }

        /// <summary>
        /// Leaves the helper empty; Unity's Graphic adds a quad covering the rect in the graphic's
        /// color.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        /// <summary>False when a CanvasGroup above (up to a canvas that sorts on its own) lets raycasts through.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                // Only canvas groups are consulted; Unity also asks every raycast filter on the
                // way up, such as masks and images with an alpha hit threshold.
                foreach (Component c in t.gameObject.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.overrideSorting) stop = true;
                    if (!(c is CanvasGroup group) || !group.enabled || ignoreParentGroups) continue;
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) ignoreParentGroups = true;
                }
                if (stop) break;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        public void SetNativeSize()
        {
            if (m_Sprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // The sprite's pixel size is used as is; Unity divides it by the image's pixels per
            // unit, which differs from 1 when the sprite's pixels per unit differ from the
            // canvas's reference.
            rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Shadow : BaseMeshEffect { }

    public abstract class BaseMeshEffect : UIBehaviour { }

    [Serializable]
    public struct SpriteState
    {
        private Sprite m_PressedSprite;

        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;
        private SpriteState m_SpriteState;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>The graphic set for the control, else the one on its own object (as the editor assigns it).</summary>
        public Graphic targetGraphic
        {
            get { return m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>(); }
            set { m_TargetGraphic = value; }
        }

        public Image image { get { return targetGraphic as Image; } set { m_TargetGraphic = value; } }

        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }

        /// <summary>Interactable, and no enabled CanvasGroup above forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                    if (group.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        public virtual void Select() { }

        /// <summary>
        /// No state changes here; Unity's Selectable selects the control on a left press and
        /// changes its tint or sprite on press and release.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        private float m_Value;
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        private Vector2 m_NormalizedPosition;

        /// <summary>
        /// The positions are only stored; Unity's ScrollRect moves its content to match and reads
        /// them back from where the content lies.
        /// </summary>
        public float horizontalNormalizedPosition { get { return m_NormalizedPosition.x; } set { m_NormalizedPosition.x = value; } }
        public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { m_NormalizedPosition.y = value; } }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        /// <summary>
        /// Nothing reads this, so the canvas is never scaled; Unity's CanvasScaler sets the canvas
        /// scale factor from it in Scale With Screen Size mode.
        /// </summary>
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas Canvas { get { return GetComponent<Canvas>(); } }

        // Results of overlay canvases lie above those seen through a camera.
        internal bool OnScreen { get { Canvas c = Canvas; return c != null && c.ScreenCamera == null; } }

        public override Camera eventCamera { get { Canvas c = Canvas; return c == null ? null : c.ScreenCamera; } }

        /// <summary>
        /// Appends the raycast targets of this canvas under the pointer, topmost first: later in the
        /// hierarchy draws on top.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = Canvas;
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            var graphics = new List<Graphic>();
            Collect(canvas.rootCanvas.transform, graphics);
            Camera cam = eventCamera;
            var corners = new Vector3[4];
            var hits = new List<(Graphic graphic, int depth, float distance)>();
            for (int depth = 0; depth < graphics.Count; depth++)
            {
                Graphic g = graphics[depth];
                if (!g.raycastTarget || !g.enabled || g.rectTransform == null || g.canvas != canvas) continue;
                g.rectTransform.GetScreenCorners(corners);
                // Graphics turned away from the camera are kept and nothing blocks the hit;
                // Unity's GraphicRaycaster drops reversed graphics by default and can let
                // colliders block.
                if (cam != null && corners.Any(c => c.z < 0f)) continue;
                if (!RectTransform.QuadContains(corners, eventData.position) || !g.Raycast(eventData.position, cam)) continue;
                hits.Add((g, depth, cam == null ? 0f : corners.Average(c => c.z)));
            }
            int order = SortingOrder(canvas);
            foreach (var hit in hits.OrderByDescending(h => h.depth))
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.graphic.gameObject,
                    module = this,
                    distance = hit.distance,
                    index = resultAppendList.Count,
                    depth = hit.depth,
                    sortingOrder = order
                });
            }
        }

        private static void Collect(Transform t, List<Graphic> graphics)
        {
            if (!t.gameObject.activeInHierarchy) return;
            graphics.AddRange(t.GetComponents<Graphic>());
            foreach (Transform child in t.children.ToArray()) Collect(child, graphics);
        }

        // The order of the nearest canvas that sorts on its own (the root or one overriding sorting).
        private static int SortingOrder(Canvas canvas)
        {
            for (Transform t = canvas.transform; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && (c.overrideSorting || c.isRootCanvas)) return c.sortingOrder;
            }
            return canvas.sortingOrder;
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;

        public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public void Clear() { vertices.Clear(); indices.Clear(); }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = vertices.Count;
            vertices.AddRange(verts.Take(4));
            indices.AddRange(new[] { start, start + 1, start + 2, start + 2, start + 3, start });
        }
    }
}
