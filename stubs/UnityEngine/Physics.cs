// Stand-in for the Unity engine (UnityEngine): rigidbodies and colliders. The step applies gravity
// and reports new overlaps as OnCollisionEnter; there is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> sTouching = new HashSet<(Collider, Collider)>();

        internal static void Step(float dt)
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            foreach (Rigidbody rb in bodies) rb.Integrate(dt);
            var now = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody rb in bodies)
                foreach (Collider a in rb.GetComponentsInChildren<Collider>())
                {
                    // detectCollisions is never checked, so a body with it set to false still
                    // reports contacts, unlike Unity.
                    if (!a.enabled || a.isTrigger) continue;
                    // Overlap is tested on the colliders' axis-aligned world bounds, so a rotated
                    // box or a capsule collides as the box around it; Unity tests the actual
                    // shapes.
                    Bounds ab = a.bounds;
                    foreach (Collider b in colliders)
                    {
                        if (b.isTrigger || b.attachedRigidbody == rb || !ab.Intersects(b.bounds)) continue;
                        if (b.attachedRigidbody != null && a.GetInstanceID() > b.GetInstanceID() && bodies.Contains(b.attachedRigidbody)) continue;
                        now.Add((a, b));
                        if (sTouching.Contains((a, b))) continue;
                        Vector3 normal = ContactNormal(ab, b.bounds);
                        Vector3 point = b.bounds.ClosestPoint(ab.center);
                        Vector3 rv = rb.velocity - (b.attachedRigidbody != null ? b.attachedRigidbody.velocity : Vector3.zero);
                        // Only OnCollisionEnter is sent; Unity also sends OnCollisionStay while
                        // contact lasts and OnCollisionExit when it ends.
                        Send(a.gameObject, new Collision(b, point, normal, rv));
                        Send(b.gameObject, new Collision(a, point, -normal, -rv));
                    }
                }
            sTouching.Clear();
            sTouching.UnionWith(now);
        }

        /// <summary>The axis of least penetration, pointing from b towards a.</summary>
        static Vector3 ContactNormal(Bounds a, Bounds b)
        {
            Vector3 best = Vector3.up; float least = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float pen = Math.Min(a.max[i] - b.min[i], b.max[i] - a.min[i]);
                if (pen >= least) continue;
                least = pen;
                best = Vector3.zero;
                best[i] = a.center[i] >= b.center[i] ? 1 : -1;
            }
            return best;
        }

        static void Send(GameObject go, Collision c)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (MonoBehaviour b in t.gameObject.GetComponents<MonoBehaviour>())
                    if (b.isActiveAndEnabled) Lifecycle.CallByName(b, "OnCollisionEnter", c);
                if (t.GetComponent<Rigidbody>() != null) break;
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity)
        {
            hit = default; bool any = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.Raycast(ray, out RaycastHit h, maxDistance) && (!any || h.distance < hit.distance)) { hit = h; any = true; }
            return any;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void Sleep() { velocity = Vector3.zero; }
        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        public void AddForce(Vector3 f, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                // The velocity changes at once, when AddForce is called; Unity applies added
                // forces at the next physics step.
                case ForceMode.Force: velocity += f * dt / mass; break;
                case ForceMode.Acceleration: velocity += f * dt; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                default: velocity += f; break;
            }
        }
        public void AddTorque(Vector3 t) => AddTorque(t, ForceMode.Force);
        public void AddTorque(Vector3 t, ForceMode mode) => angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? t : t * Time.fixedDeltaTime;
        public void AddExplosionForce(float force, Vector3 pos, float radius, float up = 0, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = position - pos;
            float f = radius > 0 ? force * Mathf.Clamp01(1 - d.magnitude / radius) : force;
            AddForce((d.normalized + Vector3.up * up).normalized * f, mode);
        }

        internal void Integrate(float dt)
        {
            if (isKinematic || dt <= 0) return;
            Vector3 v = velocity;
            if (useGravity) v += Physics.gravity * dt;
            if (drag > 0) v *= Math.Max(0, 1 - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            velocity = v;
            transform.position += v * dt;
            // Any frozen rotation axis stops all rotation here, whereas Unity freezes each axis on
            // its own. angularDrag is never applied, so spin does not slow down.
            if (!freezeRotation && (constraints & RigidbodyConstraints.FreezeRotation) == 0 && angularVelocity.sqrMagnitude > 0)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }


    public abstract class Collider : Component
    {
        bool mEnabled = true;
        public bool enabled { get => mEnabled; set => mEnabled = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The collider's shape in local space.</summary>
        internal abstract Bounds LocalBounds { get; }

        public Bounds bounds => transform.TransformBounds(LocalBounds);

        /// <summary>Casts a world-space ray at the collider's own (oriented) shape.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!mEnabled || gameObject == null || !gameObject.activeInHierarchy) return false;
            Vector3 lo = transform.InverseTransformPoint(ray.origin);
            Vector3 ld = transform.InverseTransformPoint(ray.origin + ray.direction) - lo;
            if (ld.sqrMagnitude < 1e-20f) return false;
            var local = new Ray(lo, ld);
            if (!LocalBounds.IntersectRay(local, out float ldist)) return false;
            Vector3 wp = transform.TransformPoint(local.GetPoint(ldist));
            float dist = Vector3.Distance(ray.origin, wp);
            if (dist > maxDistance) return false;
            // The normal is the reversed ray direction, not the surface normal that Unity reports.
            hitInfo = new RaycastHit { point = wp, distance = dist, collider = this, normal = -ray.direction };
            return true;
        }
        /// <summary>
        /// The closest point is taken on the world bounds, not on the collider's true shape as in
        /// Unity.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
        public Vector3 ClosestPointOnBounds(Vector3 p) => bounds.ClosestPoint(p);
    }

    public class PhysicMaterial : Object { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
        internal override void OnAdded()
        {
            Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
            if (m != null) { center = m.bounds.center; size = m.bounds.size; }
        }
    }


    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0, 1, 2 for the X, Y, Z axis.</summary>
        public int direction { get; set; } = 1;
        /// <summary>
        /// The capsule is treated as its bounding box for contacts and raycasts, so its rounded
        /// ends behave as square corners.
        /// </summary>
        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 s = Vector3.one * radius * 2;
                s[direction] = Math.Max(height, radius * 2);
                return new Bounds(center, s);
            }
        }
    }


    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider otherCollider { get; internal set; }
        public float separation { get; internal set; }
    }

    public class Collision
    {
        public Collision(Collider iOther, Vector3 iPoint, Vector3 iNormal, Vector3 iRelativeVelocity)
        {
            collider = iOther;
            relativeVelocity = iRelativeVelocity;
            contacts = new[] { new ContactPoint { point = iPoint, normal = iNormal, otherCollider = iOther } };
        }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
    }
}
