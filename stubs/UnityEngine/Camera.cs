// Stand-in for the Unity engine's Camera: a perspective projection over the stand-in's Screen, whose
// screen, viewport and world conversions agree with each other. Nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public float depth;
        public Color backgroundColor = new Color(0f, 0f, 0f, 1f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                if (cachedMain != null && cachedMain.isActiveAndEnabled && cachedMain.gameObject.CompareTag("MainCamera")) return cachedMain;
                cachedMain = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
                return cachedMain;
            }
        }

        private static Camera cachedMain;

        /// <summary>
        /// Always the main camera in this stub, whereas Unity gives the camera that is rendering at
        /// that moment.
        /// </summary>
        public static Camera current { get { return main; } }

        /// <summary>
        /// The whole screen in every case, since this stub has no viewport rect; Unity's value
        /// follows the camera's rect.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        /// <summary>
        /// Read-only and taken from the screen, whereas Unity also lets scripts set the aspect.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        private float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeightAt(local.z);
            if (Mathf.Abs(halfH) < 1e-6f) halfH = 1e-6f;
            float halfW = halfH * aspect;
            return new Vector3(0.5f + local.x / (2f * halfW), 0.5f + local.y / (2f * halfH), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            Vector3 dir = far - transform.position;
            Vector3 near = transform.position + dir.normalized * (nearClipPlane / Vector3.Dot(dir.normalized, transform.forward));
            return new Ray(near, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
