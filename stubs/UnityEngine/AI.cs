// Stand-in for Unity (UnityEngine.AI): a walkable area made of the rectangles of the enabled
// NavMeshSurfaces, and agents that walk straight toward their destination across it.
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance,
        LowQualityObstacleAvoidance,
        MedQualityObstacleAvoidance,
        GoodQualityObstacleAvoidance,
        HighQualityObstacleAvoidance
    }

    public enum NavMeshObstacleShape { Capsule, Box }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Snaps to the nearest point of any surface, if it lies within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (NavMeshSurface surface in Simulation.Live<NavMeshSurface>().Where(s => s.isActiveAndEnabled))
            {
                Vector3 point = surface.Clamp(sourcePosition);
                float distance = Vector3.Distance(point, sourcePosition);
                if (distance < best)
                {
                    best = distance;
                    hit = new NavMeshHit { position = point, distance = distance, hit = true };
                }
            }
            if (best <= maxDistance)
                return true;
            hit = default;
            return false;
        }
    }

    /// <summary>Stand-in for the baked surface: the rectangle center ± size/2 around the object, at its height.</summary>
    public sealed class NavMeshSurface : Behaviour
    {
        public Vector3 center;
        public Vector3 size = new Vector3(10f, 0f, 10f);

        internal Vector3 Clamp(Vector3 p)
        {
            Vector3 c = transform.position + center;
            return new Vector3(
                Mathf.Clamp(p.x, c.x - size.x * 0.5f, c.x + size.x * 0.5f),
                c.y,
                Mathf.Clamp(p.z, c.z - size.z * 0.5f, c.z + size.z * 0.5f));
        }
    }

    /// <summary>Keeps its settings; nothing is carved.</summary>
    public sealed class NavMeshObstacle : Behaviour
    {
        [SerializeField] NavMeshObstacleShape m_Shape;
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        [SerializeField] bool m_Carving;
        [SerializeField] bool m_CarveOnlyStationary = true;

        public NavMeshObstacleShape shape { get => m_Shape; set => m_Shape = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public bool carving { get => m_Carving; set => m_Carving = value; }
        public bool carveOnlyStationary { get => m_CarveOnlyStationary; set => m_CarveOnlyStationary = value; }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        /// <summary>How far off the walkable area an agent may stand and still count as on it.</summary>
        const float OnMeshTolerance = 0.5f;

        [SerializeField] float m_Speed = 3.5f;
        [SerializeField] float m_AngularSpeed = 120f;
        [SerializeField] float m_StoppingDistance;
        [SerializeField] bool m_UpdatePosition = true;
        [SerializeField] bool m_UpdateRotation = true;
        [SerializeField] ObstacleAvoidanceType m_ObstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

        bool m_HasPath;
        Vector3 m_Destination;
        Vector3 m_SimulatedPosition;
        bool m_PositionDetached;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        public float stoppingDistance { get => m_StoppingDistance; set => m_StoppingDistance = value; }
        public bool isStopped { get; set; }
        public ObstacleAvoidanceType obstacleAvoidanceType { get => m_ObstacleAvoidanceType; set => m_ObstacleAvoidanceType = value; }
        public bool updateRotation { get => m_UpdateRotation; set => m_UpdateRotation = value; }

        /// <summary>While off, the agent moves its own position and leaves the transform alone.</summary>
        public bool updatePosition
        {
            get => m_UpdatePosition;
            set
            {
                if (m_UpdatePosition == value)
                    return;
                m_UpdatePosition = value;
                if (!value)
                {
                    m_SimulatedPosition = transform.position;
                    m_PositionDetached = true;
                }
                else if (m_PositionDetached)
                {
                    transform.position = m_SimulatedPosition;
                    m_PositionDetached = false;
                }
            }
        }

        public Vector3 velocity { get; private set; }
        public bool pathPending => false;
        public bool hasPath => m_HasPath && isActiveAndEnabled;
        public Vector3 destination => m_Destination;
        public float remainingDistance => hasPath ? Vector3.Distance(Position, m_Destination) : 0f;

        Vector3 Position
        {
            get => m_PositionDetached ? m_SimulatedPosition : transform.position;
            set
            {
                if (m_PositionDetached)
                    m_SimulatedPosition = value;
                else
                    transform.position = value;
            }
        }

        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(Position, out _, OnMeshTolerance, NavMesh.AllAreas);

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh || !NavMesh.SamplePosition(target, out NavMeshHit hit, float.MaxValue, NavMesh.AllAreas))
                return false;
            m_Destination = hit.position;
            m_HasPath = true;
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!NavMesh.SamplePosition(newPosition, out NavMeshHit hit, OnMeshTolerance * 2f, NavMesh.AllAreas))
                return false;
            transform.position = hit.position;
            m_SimulatedPosition = hit.position;
            ResetPath();
            return true;
        }

        internal static void StepAll(float deltaTime)
        {
            foreach (NavMeshAgent agent in Simulation.Live<NavMeshAgent>().ToList())
                agent.Step(deltaTime);
        }

        /// <summary>Moves straight toward the destination, braking to a stop inside the stopping distance.</summary>
        void Step(float deltaTime)
        {
            if (!hasPath || isStopped || deltaTime <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 toTarget = m_Destination - Position;
            float distance = toTarget.magnitude;
            if (distance <= m_StoppingDistance)
            {
                velocity = Vector3.zero;
                return;
            }
            // Brakes a hair inside the stopping distance, so arrival is not lost to rounding.
            float travel = Mathf.Min(m_Speed * deltaTime, Mathf.Min(distance, distance - m_StoppingDistance + 0.01f));
            if (travel <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 step = toTarget.normalized * travel;
            Position += step;
            velocity = step / deltaTime;
            if (m_UpdateRotation && !m_PositionDetached)
                transform.rotation = Quaternion.LookRotation(new Vector3(step.x, 0f, step.z));
        }
    }
}
