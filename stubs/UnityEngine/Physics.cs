// Stand-in for the Unity engine's physics and rendering part: ray and box queries against Box, Sphere
// and Mesh colliders in world space, Rigidbody motion by velocity with OnCollisionEnter, Mesh data,
// MeshFilter, renderers that keep their materials, and CreatePrimitive. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal int m_FaceID;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
        public int triangleIndex { get { return m_FaceID; } }
        public Rigidbody rigidbody { get { return m_Collider == null ? null : m_Collider.attachedRigidbody; } }

        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody body = m_Collider.attachedRigidbody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        // Faces that only touch do not overlap.
        internal const float Eps = 1e-4f;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit hit in Hits(origin, direction, maxDistance, layerMask))
            {
                if (!found || hit.m_Distance < hitInfo.m_Distance) hitInfo = hit;
                found = true;
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Hits(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            var box = new Box(center, orientation, Abs(halfExtents));
            Bounds bounds = box.WorldBounds();
            return SceneColliders(layerMask).Where(c => Touch(bounds, c.WorldBounds()) && OverlapsBox(c, box)).ToArray();
        }

        private static List<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in SceneColliders(layerMask))
            {
                if (c.Raycast(origin, dir, out float distance, out Vector3 normal, out int triangle) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { m_Collider = c, m_Point = origin + dir * distance, m_Normal = normal, m_Distance = distance, m_FaceID = triangle });
                }
            }
            return hits;
        }

        internal static List<Collider> SceneColliders(int layerMask)
        {
            Collider.registry.RemoveAll(c => c.destroyed);
            return Collider.registry.Where(c => c.InScene && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
        }

        // Contacts of non-trigger collider pairs, to send OnCollisionEnter once when a pair starts to overlap.
        private static readonly Dictionary<(int, int), (Collider a, Collider b)> contacts = new Dictionary<(int, int), (Collider, Collider)>();

        internal static void UpdateContacts(Rigidbody body)
        {
            foreach (var key in contacts.Where(p => !p.Value.a.InScene || !p.Value.b.InScene).Select(p => p.Key).ToList()) contacts.Remove(key);
            List<Collider> all = SceneColliders(AllLayers);
            List<Collider> own = all.Where(c => c.transform.IsChildOf(body.transform) && c.attachedRigidbody == body).ToList();
            foreach (Collider a in own)
            {
                foreach (Collider b in all)
                {
                    if (own.Contains(b)) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = (Math.Min(ia, ib), Math.Max(ia, ib));
                    // Pairs where either collider is a trigger never count as touching, so no
                    // OnTriggerEnter message is ever sent, unlike Unity, which sends trigger
                    // messages for such pairs.
                    bool touching = !a.isTrigger && !b.isTrigger && Overlap(a, b);
                    if (!touching)
                    {
                        contacts.Remove(key);
                        continue;
                    }
                    if (contacts.ContainsKey(key)) continue;
                    contacts[key] = (a, b);
                    // Only OnCollisionEnter is sent, once per pair until the pair separates;
                    // unlike Unity, this stub never sends OnCollisionStay or OnCollisionExit.
                    SendCollision(a, b);
                    SendCollision(b, a);
                }
            }
        }

        private static void SendCollision(Collider receiver, Collider other)
        {
            if (!receiver.InScene) return;
            Rigidbody body = receiver.attachedRigidbody;
            GameObject target = body != null ? body.gameObject : receiver.gameObject;
            var collision = new Collision(other);
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>()) Messages.Send(mb, "OnCollisionEnter", collision);
        }

        // Shape tests in world space.

        internal static bool Overlap(Collider a, Collider b)
        {
            if (a is MeshCollider && b is MeshCollider) return false;
            if (a is MeshCollider) (a, b) = (b, a);
            if (!Touch(a.WorldBounds(), b.WorldBounds())) return false;
            if (a is BoxCollider box) return OverlapsBox(b, box.WorldBox());
            if (a is SphereCollider sphere)
            {
                sphere.WorldSphere(out Vector3 c, out float r);
                return OverlapsSphere(b, c, r);
            }
            return false;
        }

        private static bool OverlapsBox(Collider c, Box box)
        {
            switch (c)
            {
                case BoxCollider other:
                    Box ob = other.WorldBox();
                    return ConvexOverlap(box.Corners(), box.Axes(), box.Axes(), ob.Corners(), ob.Axes(), ob.Axes());
                case SphereCollider sphere:
                    sphere.WorldSphere(out Vector3 center, out float radius);
                    return BoxSphere(box, center, radius);
                case MeshCollider mesh:
                    Bounds bounds = box.WorldBounds();
                    Vector3[] corners = box.Corners(), axes = box.Axes();
                    foreach (Vector3[] t in mesh.WorldTriangles())
                    {
                        if (!Touch(bounds, TriangleBounds(t))) continue;
                        Vector3[] edges = { t[1] - t[0], t[2] - t[1], t[0] - t[2] };
                        if (ConvexOverlap(corners, axes, axes, t, new[] { Vector3.Cross(edges[0], edges[1]) }, edges)) return true;
                    }
                    return false;
            }
            return false;
        }

        private static bool OverlapsSphere(Collider c, Vector3 center, float radius)
        {
            switch (c)
            {
                case BoxCollider box:
                    return BoxSphere(box.WorldBox(), center, radius);
                case SphereCollider other:
                    other.WorldSphere(out Vector3 oc, out float or);
                    return Vector3.Distance(center, oc) < radius + or - Eps;
                case MeshCollider mesh:
                    foreach (Vector3[] t in mesh.WorldTriangles())
                    {
                        if (Vector3.Distance(center, ClosestPointOnTriangle(center, t[0], t[1], t[2])) < radius - Eps) return true;
                    }
                    return false;
            }
            return false;
        }

        private static bool BoxSphere(Box box, Vector3 center, float radius)
        {
            Vector3 p = Quaternion.Inverse(box.rotation) * (center - box.center);
            var q = new Vector3(Mathf.Clamp(p.x, -box.half.x, box.half.x), Mathf.Clamp(p.y, -box.half.y, box.half.y), Mathf.Clamp(p.z, -box.half.z, box.half.z));
            return Vector3.Distance(p, q) < radius - Eps;
        }

        // Separating axis test of two convex point sets: their face normals and the crosses of their edges.
        private static bool ConvexOverlap(Vector3[] a, Vector3[] aFaces, Vector3[] aEdges, Vector3[] b, Vector3[] bFaces, Vector3[] bEdges)
        {
            foreach (Vector3 n in aFaces) if (Separated(a, b, n)) return false;
            foreach (Vector3 n in bFaces) if (Separated(a, b, n)) return false;
            foreach (Vector3 ea in aEdges)
            {
                foreach (Vector3 eb in bEdges) if (Separated(a, b, Vector3.Cross(ea, eb))) return false;
            }
            return true;
        }

        private static bool Separated(Vector3[] a, Vector3[] b, Vector3 axis)
        {
            float len = axis.magnitude;
            if (len < 1e-6f) return false;
            axis /= len;
            Project(a, axis, out float minA, out float maxA);
            Project(b, axis, out float minB, out float maxB);
            return maxA <= minB + Eps || maxB <= minA + Eps;
        }

        private static void Project(Vector3[] points, Vector3 axis, out float min, out float max)
        {
            min = float.PositiveInfinity;
            max = float.NegativeInfinity;
            foreach (Vector3 p in points)
            {
                float d = Vector3.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }

        private static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        internal static bool Touch(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        internal static Bounds BoundsOf(IEnumerable<Vector3> points)
        {
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), max = -min;
            foreach (Vector3 p in points)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            if (min.x > max.x) return new Bounds(Vector3.zero, Vector3.zero);
            return new Bounds((min + max) * 0.5f, max - min);
        }

        private static Bounds TriangleBounds(Vector3[] t) { return BoundsOf(t); }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

        internal static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
    }

    // An oriented box in world space.
    internal struct Box
    {
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;

        public Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            this.center = center;
            this.rotation = rotation;
            this.half = half;
        }

        public Vector3[] Axes() { return new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward }; }

        public Vector3[] Corners()
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                corners[i] = center + rotation * local;
            }
            return corners;
        }

        public Bounds WorldBounds()
        {
            Vector3[] axes = Axes();
            return new Bounds(center, (Physics.Abs(axes[0]) * half.x + Physics.Abs(axes[1]) * half.y + Physics.Abs(axes[2]) * half.z) * 2f);
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> registry = new List<Collider>();

        private bool m_Enabled = true;
        private bool m_IsTrigger;

        public Collider() { registry.Add(this); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody attachedRigidbody
        {
            get { return gameObject == null ? null : (Rigidbody)gameObject.GetComponentInParent(typeof(Rigidbody), true); }
        }

        internal bool InScene { get { return !destroyed && m_Enabled && gameObject != null && !gameObject.isAsset && gameObject.activeInHierarchy; } }

        // The distance along a normalized ray to where it enters the shape; a ray starting inside a solid shape hits nothing.
        internal virtual bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out int triangle)
        {
            distance = 0f;
            normal = Vector3.zero;
            triangle = -1;
            return false;
        }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        public Bounds bounds { get { return WorldBounds(); } }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Center;
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal Box WorldBox()
        {
            Transform t = transform;
            return new Box(t.TransformPoint(m_Center), t.rotation, Physics.Abs(Vector3.Scale(t.lossyScale, m_Size)) * 0.5f);
        }

        internal override Bounds WorldBounds() { return WorldBox().WorldBounds(); }

        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out int triangle)
        {
            base.Raycast(origin, dir, out distance, out normal, out triangle);
            Box box = WorldBox();
            Quaternion inverse = Quaternion.Inverse(box.rotation);
            Vector3 o = inverse * (origin - box.center), d = inverse * dir;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int entered = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = Physics.Axis(o, i), di = Physics.Axis(d, i), hi = Physics.Axis(box.half, i);
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(oi) > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; entered = i; }
                tMax = Math.Min(tMax, t2);
            }
            if (entered < 0 || tMax < tMin || tMin < 0f) return false;
            float sign = Physics.Axis(d, entered) > 0f ? -1f : 1f;
            Vector3 local = entered == 0 ? new Vector3(sign, 0f, 0f) : entered == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            distance = tMin;
            normal = box.rotation * local;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 m_Center;
        private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal void WorldSphere(out Vector3 c, out float r)
        {
            Transform t = transform;
            Vector3 s = Physics.Abs(t.lossyScale);
            c = t.TransformPoint(m_Center);
            r = Math.Abs(m_Radius) * Math.Max(s.x, Math.Max(s.y, s.z));
        }

        internal override Bounds WorldBounds()
        {
            WorldSphere(out Vector3 c, out float r);
            return new Bounds(c, Vector3.one * (2f * r));
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out int triangle)
        {
            base.Raycast(origin, dir, out distance, out normal, out triangle);
            WorldSphere(out Vector3 c, out float r);
            Vector3 m = origin - c;
            float b = Vector3.Dot(m, dir), k = Vector3.Dot(m, m) - r * r;
            if (k <= 0f || b > 0f) return false;
            float disc = b * b - k;
            if (disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            normal = (origin + dir * distance - c).normalized;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh m_SharedMesh;
        [NonSerialized] private Mesh boundsMesh;
        [NonSerialized] private int boundsVersion = -1;
        [NonSerialized] private Bounds localBounds;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        private Bounds LocalBounds()
        {
            if (!ReferenceEquals(boundsMesh, m_SharedMesh) || boundsVersion != m_SharedMesh.version)
            {
                boundsMesh = m_SharedMesh;
                boundsVersion = m_SharedMesh.version;
                localBounds = Physics.BoundsOf(m_SharedMesh.m_Vertices);
            }
            return localBounds;
        }

        internal override Bounds WorldBounds()
        {
            if (m_SharedMesh == null) return base.WorldBounds();
            Bounds b = LocalBounds();
            var box = new Box(transform.TransformPoint(b.center), transform.rotation, Physics.Abs(Vector3.Scale(transform.lossyScale, b.extents)));
            return box.WorldBounds();
        }

        internal IEnumerable<Vector3[]> WorldTriangles()
        {
            if (m_SharedMesh == null) yield break;
            Vector3[] v = m_SharedMesh.m_Vertices;
            int[] tris = m_SharedMesh.m_Triangles;
            Vector3 pos = transform.position, scale = transform.lossyScale;
            Quaternion rot = transform.rotation;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                yield return new[] { pos + rot * Vector3.Scale(scale, v[tris[i]]), pos + rot * Vector3.Scale(scale, v[tris[i + 1]]), pos + rot * Vector3.Scale(scale, v[tris[i + 2]]) };
            }
        }

        // The ray is taken into the mesh's space; back faces are not hit, as in the engine.
        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out int triangle)
        {
            base.Raycast(origin, dir, out distance, out normal, out triangle);
            if (m_SharedMesh == null) return false;
            Vector3 scale = transform.lossyScale;
            if (scale.x == 0f || scale.y == 0f || scale.z == 0f) return false;
            Quaternion rot = transform.rotation, inverse = Quaternion.Inverse(rot);
            Vector3 inv = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
            Vector3 o = Vector3.Scale(inv, inverse * (origin - transform.position));
            Vector3 d = Vector3.Scale(inv, inverse * dir);
            float flip = scale.x * scale.y * scale.z < 0f ? -1f : 1f;
            Vector3[] v = m_SharedMesh.m_Vertices;
            int[] tris = m_SharedMesh.m_Triangles;
            bool found = false;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                Vector3 n = Vector3.Cross(e1, e2);
                if (flip * Vector3.Dot(d, n) >= 0f) continue;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) / det;
                if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t < 0f || (found && t >= distance)) continue;
                found = true;
                distance = t;
                triangle = i / 3;
                normal = (rot * Vector3.Scale(inv, n)).normalized * flip;
            }
            return found;
        }
    }

    /// <summary>
    /// Unlike Unity's Collision, this stub carries only the other collider and what derives from
    /// it, with no contact points, relative velocity or impulse.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other) { collider = other; }

        public Collider collider { get; }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { Rigidbody body = rigidbody; return body != null ? body.gameObject : collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class Rigidbody : Component, IEngineFixedStep
    {
        private Vector3 m_Velocity;
        private bool m_IsKinematic;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        void IEngineFixedStep.FixedStep(float dt)
        {
            if (m_IsKinematic) return;
            // Position changes by velocity alone, with no gravity, drag or mass, and overlapping
            // colliders are not pushed apart; Unity applies gravity by default and resolves
            // contacts, so bodies here pass through each other and keep a constant velocity.
            if (m_Velocity != Vector3.zero) transform.position += m_Velocity * dt;
            Physics.UpdateContacts(this);
        }
    }

    public sealed class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        internal int[] m_Triangles = new int[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color32[] m_Colors32 = new Color32[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Bounds m_Bounds;
        internal int version;

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); version++; } }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                m_Triangles = Copy(value);
                version++;
                RecalculateBounds();
            }
        }

        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Copy(value); } }
        public Color32[] colors32 { get { return (Color32[])m_Colors32.Clone(); } set { m_Colors32 = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        public int vertexCount { get { return m_Vertices.Length; } }

        private static T[] Copy<T>(T[] values) { return values == null ? new T[0] : (T[])values.Clone(); }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_UV = new Vector2[0];
            m_Colors32 = new Color32[0];
            m_Normals = new Vector3[0];
            m_Bounds = default(Bounds);
            version++;
        }

        public void RecalculateBounds() { m_Bounds = Physics.BoundsOf(m_Vertices); }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            m_Normals = normals;
        }

        public void MarkDynamic() { }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)MemberwiseClone();
            copy.m_Vertices = Copy(m_Vertices);
            copy.m_Triangles = Copy(m_Triangles);
            copy.m_UV = Copy(m_UV);
            copy.m_Colors32 = Copy(m_Colors32);
            copy.m_Normals = Copy(m_Normals);
            return copy;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        [NonSerialized] private Mesh ownMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // The first access gives this filter its own copy of the shared mesh, as in the engine.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh();
                else if (!ReferenceEquals(m_Mesh, ownMesh))
                {
                    var copy = (Mesh)m_Mesh.CloneAsset();
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                }
                ownMesh = m_Mesh;
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material m_Material = new Material { name = "Default-Material" };
        [NonSerialized] private Material ownMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter == null ? null : filter.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
                }
                return world;
            }
        }

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        // The first access gives this renderer its own instance of the shared material, as in the engine.
        public Material material
        {
            get
            {
                if (m_Material != null && !ReferenceEquals(m_Material, ownMaterial))
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    ownMaterial = m_Material;
                }
                return m_Material;
            }
            set { m_Material = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer { }

    public sealed partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var verts = new List<Vector3>();
            var tris = new List<int>();
            // Plane is one 10 by 10 quad of two triangles here, where Unity builds a subdivided
            // grid, and Sphere, Capsule and Cylinder are given box meshes; no UVs are set, unlike
            // Unity's primitive meshes.
            if (type == PrimitiveType.Plane) AddFace(verts, tris, Vector3.zero, Vector3.forward * 5f, Vector3.right * 5f);
            else if (type == PrimitiveType.Quad) AddFace(verts, tris, Vector3.zero, Vector3.up * 0.5f, Vector3.right * 0.5f);
            else
            {
                Vector3 half = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(0.5f, 1f, 0.5f) : Vector3.one * 0.5f;
                foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, -Vector3.forward })
                {
                    Vector3 u = n.y != 0f ? Vector3.right : Vector3.up;
                    Vector3 v = Vector3.Cross(n, u);
                    AddFace(verts, tris, Vector3.Scale(n, half), Vector3.Scale(u, half), Vector3.Scale(v, half));
                }
            }
            var mesh = new Mesh { name = type.ToString(), vertices = verts.ToArray(), triangles = tris.ToArray() };
            mesh.RecalculateNormals();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
                default:
                    // Capsule and Cylinder fall through to a BoxCollider sized to the mesh bounds,
                    // where Unity gives both a CapsuleCollider.
                    go.AddComponent<BoxCollider>().size = mesh.bounds.size;
                    break;
            }
            return go;
        }

        // A rectangle around center spanned by u and v, facing Cross(u, v).
        private static void AddFace(List<Vector3> verts, List<int> tris, Vector3 center, Vector3 u, Vector3 v)
        {
            int i = verts.Count;
            verts.Add(center - u - v);
            verts.Add(center - u + v);
            verts.Add(center + u + v);
            verts.Add(center + u - v);
            tris.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
        }
    }
}
