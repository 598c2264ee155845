// Stand-in for Unity (UnityEngine): box colliders with ray casts, a perspective camera, the screen
// and mouse input (set by the host or a test through Simulation).
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        /// <summary>Distance along the ray to the first surface it meets, or null.</summary>
        internal virtual float? Intersect(Ray ray) => null;
    }

    /// <summary>
    /// Only box colliders can be hit in this stub, since the base Collider never reports an
    /// intersection; Unity also casts against its other collider shapes.
    /// </summary>
    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        /// <summary>Slab test in the box's own space, so rotation and scale are honoured.</summary>
        internal override float? Intersect(Ray ray)
        {
            Transform t = transform;
            Vector3 origin = t.InverseTransformPoint(ray.origin) - m_Center;
            Vector3 ahead = t.InverseTransformPoint(ray.origin + ray.direction) - m_Center - origin;
            // Because enter starts at 0, a ray whose origin lies inside the box hits it at
            // distance 0, whereas Unity's ray casts do not detect colliders their origin is
            // inside.
            float enter = 0f, exit = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z }, d = { ahead.x, ahead.y, ahead.z }, h = { m_Size.x / 2f, m_Size.y / 2f, m_Size.z / 2f };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -h[i] || o[i] > h[i])
                        return null;
                    continue;
                }
                float a = (-h[i] - o[i]) / d[i], b = (h[i] - o[i]) / d[i];
                enter = Mathf.Max(enter, Mathf.Min(a, b));
                exit = Mathf.Min(exit, Mathf.Max(a, b));
                if (enter > exit)
                    return null;
            }
            // The local direction was one world unit long, so the parameter is a world distance.
            return enter;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Nearest enabled collider on an active object in the mask; triggers count unless ignored.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Simulation.Live<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;
                float? distance = c.Intersect(ray);
                if (distance.HasValue && distance.Value <= best)
                {
                    best = distance.Value;
                    hitInfo = new RaycastHit { point = ray.GetPoint(best), distance = best, collider = c };
                    found = true;
                }
            }
            return found;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here; in Unity these report the real screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main =>
            Simulation.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        float TanHalf => System.MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
        float Aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = position.x / Screen.width * 2f - 1f;
            float ny = position.y / Screen.height * 2f - 1f;
            Vector3 local = new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Screen pixels of a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = local.x / (local.z * TanHalf * Aspect);
            float ny = local.y / (local.z * TanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class Input
    {
        static readonly bool[] s_Down = new bool[3];

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => s_Down[button];

        internal static void Press(int button) => s_Down[button] = true;

        internal static void EndFrame() => System.Array.Clear(s_Down);

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }
}
