// Stand-in for UnityEngine physics (box colliders, trigger enter/exit, raycasts) and UnityEngine.AI.NavMeshAgent (straight-line walking).
using System;
using System.Collections.Generic;
using UnityEngine.AI;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        // World-space axis-aligned box around the collider.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 h = m_Size * 0.5f;
                Bounds b = new Bounds(t.TransformPoint(m_Center - h), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                    b.Encapsulate(t.TransformPoint(m_Center + corner));
                }
                return b;
            }
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (RaycastHit h in StandIn.Engine.RaycastAll(ray, maxDistance, layerMask))
            {
                if (!found || h.m_Distance < hitInfo.m_Distance) hitInfo = h;
                found = true;
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return StandIn.Engine.RaycastAll(ray, maxDistance, DefaultRaycastLayers).ToArray();
        }
    }
}

namespace UnityEngine.AI
{
    // Walks its transform to the destination in a straight line at its speed; it arrives exactly on the point.
    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] float m_Speed = 3.5f;
        [SerializeField] float m_StoppingDistance;

        internal bool m_HasPath;
        internal Vector3 m_Destination;
        internal Vector3 m_Velocity;

        public float stoppingDistance { get { return m_StoppingDistance; } set { m_StoppingDistance = value; } }
        /// <summary>
        /// Always false here because a destination takes effect at once. In Unity it can stay true
        /// for some frames after SetDestination.
        /// </summary>
        public bool pathPending { get { return false; } }
        public bool hasPath { get { return m_HasPath; } }
        public Vector3 pathEndPosition { get { return m_HasPath ? m_Destination : transform.position; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public float remainingDistance
        {
            get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        /// <summary>
        /// stoppingDistance is never read, so the agent walks right onto the destination. Unity
        /// stops within that distance.
        /// </summary>
        internal void Move(float dt)
        {
            if (!m_HasPath) return;
            Vector3 pos = transform.position;
            Vector3 step = Vector3.MoveTowards(pos, m_Destination, m_Speed * dt);
            if ((step - m_Destination).sqrMagnitude < 1E-10f)
            {
                transform.position = m_Destination;
                m_HasPath = false;
                m_Velocity = Vector3.zero;
                return;
            }
            m_Velocity = (step - pos) / dt;
            transform.position = step;
        }
    }
}

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        static readonly Dictionary<(int, int), (Collider, Collider)> s_Touching = new Dictionary<(int, int), (Collider, Collider)>();

        static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Component c in LiveComponents(typeof(Collider)))
                if (((Collider)c).enabled) list.Add((Collider)c);
            return list;
        }

        // Pairs of overlapping colliders (at least one a trigger, not on the same object or on an object and its
        // ancestor) get OnTriggerEnter when they start to overlap and OnTriggerExit when they stop; a pair whose
        // collider is disabled, deactivated or destroyed is dropped without a message.
        static void StepPhysics()
        {
            List<Collider> colliders = LiveColliders();
            Bounds[] bounds = new Bounds[colliders.Count];
            for (int i = 0; i < colliders.Count; i++) bounds[i] = colliders[i].bounds;

            Dictionary<(int, int), (Collider, Collider)> now = new Dictionary<(int, int), (Collider, Collider)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // No Rigidbody is needed for a trigger pair here. Unity sends trigger messages
                    // only when at least one of the two has a Rigidbody.
                    if (!(a.isTrigger || b.isTrigger) || !Overlap(bounds[i], bounds[j])) continue;
                    Transform ta = a.m_GameObject.transform, tb = b.m_GameObject.transform;
                    if (ta.IsChildOf(tb) || tb.IsChildOf(ta)) continue;
                    if (a.m_InstanceID > b.m_InstanceID) (a, b) = (b, a);
                    var key = (a.m_InstanceID, b.m_InstanceID);
                    now[key] = (a, b);
                    if (!s_Touching.ContainsKey(key)) entered.Add((a, b));
                }
            }
            HashSet<int> live = new HashSet<int>();
            foreach (Collider c in colliders) live.Add(c.m_InstanceID);
            List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in s_Touching)
                if (!now.ContainsKey(pair.Key) && live.Contains(pair.Key.Item1) && live.Contains(pair.Key.Item2))
                    exited.Add(pair.Value);
            s_Touching.Clear();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in now) s_Touching[pair.Key] = pair.Value;

            foreach (var (a, b) in entered)
            {
                SendTrigger(a, b, "OnTriggerEnter");
                SendTrigger(b, a, "OnTriggerEnter");
            }
            foreach (var (a, b) in exited)
            {
                SendTrigger(a, b, "OnTriggerExit");
                SendTrigger(b, a, "OnTriggerExit");
            }
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            const float eps = 1e-4f;
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x - eps && amax.x > bmin.x + eps
                && amin.y < bmax.y - eps && amax.y > bmin.y + eps
                && amin.z < bmax.z - eps && amax.z > bmin.z + eps;
        }

        // Trigger messages reach every behaviour of the object, disabled ones too, as in the engine.
        static void SendTrigger(Collider self, Collider other, string message)
        {
            if (self.m_Destroyed || other.m_Destroyed || !self.m_GameObject.activeInHierarchy) return;
            foreach (Component c in self.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                    Call(mb, message, other);
        }

        internal static List<RaycastHit> RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.m_GameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(ray.origin)) continue;
                if (b.IntersectRay(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { m_Collider = c, m_Point = ray.GetPoint(d), m_Distance = d });
            }
            return hits;
        }

        static void StepNavMeshAgents()
        {
            foreach (Component c in new List<Component>(LiveComponents(typeof(NavMeshAgent))))
            {
                NavMeshAgent agent = (NavMeshAgent)c;
                if (agent.enabled && !agent.m_Destroyed) agent.Move(FrameTime);
            }
        }
    }
}
