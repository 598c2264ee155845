/*
 * Drives a NavMeshAgent toward a target transform and pauses it during knockbacks. The target is
 * found by the "Golem" tag in Start unless SetTarget already supplied one. Each Update either
 * holds still, during a knockback lock or inside melee range, or moves to a surround point just
 * inside attack range on the side the monster already occupies. That point is re-planned on a
 * timer or when the target moves more than half a unit. Facing is set by hand because agent
 * rotation is disabled. ApplyKnockbackFrom runs a coroutine that slides the transform with agent
 * position updates off, warps the agent to the end point and raises KnockbackCompleted.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class MonsterMovement : MonoBehaviour
{
    /// <summary>
    /// A flat direction with a squared length below this counts as zero, meaning a length under
    /// 0.01 units.
    /// </summary>
    private const float MinDirectionSqrMagnitude = 0.0001f;
    /// <summary>
    /// Compared with the squared velocity, so facing follows movement above about 0.22 units per
    /// second.
    /// </summary>
    private const float MovementFacingSpeedThreshold = 0.05f;
    private const float KnockbackDuration = 0.6f;
    private const float KnockbackSettleDelay = 0.15f;

    [SerializeField] private MonsterConfig m_Config;

    public MonsterConfig Config => m_Config;

    private NavMeshAgent m_Agent;
    private MeleeAttackComponent m_MeleeAttack;
    private Transform m_Target;
    private Vector3 m_LastTargetPosition;
    private float m_NextDestinationUpdate;
    /// <summary>
    /// Update keeps the agent stopped until this Time.time, which each push sets to 0.75 s after it
    /// starts.
    /// </summary>
    private float m_KnockbackLockUntil;
    private ObstacleAvoidanceType m_DefaultAvoidance;
    private Coroutine m_KnockbackRoutine;
    /// <summary>
    /// The agent's updatePosition from before the current push, put back when the push ends or is
    /// replaced.
    /// </summary>
    private bool m_AgentUpdatePosition;
    public bool IsKnockbackActive => m_KnockbackRoutine != null;

    public event System.Action KnockbackCompleted;

    void Awake()
    {
        m_Agent = GetComponent<NavMeshAgent>();
        m_MeleeAttack = GetComponent<MeleeAttackComponent>();
        // UpdateRotation turns the transform, so the agent must not turn it as well.
        m_Agent.updateRotation = false;
        // Saved because Update switches avoidance off inside melee range and puts this value back
        // outside it.
        m_DefaultAvoidance = m_Agent.obstacleAvoidanceType;
    }

    void Start()
    {
        m_Agent.speed = m_Config != null ? m_Config.MoveSpeed : m_Agent.speed;
        float attackRange = m_MeleeAttack != null ? m_MeleeAttack.AttackRange : 2f;
        // 15% of attack range: a range of 2 gives a stopping distance of 0.3.
        m_Agent.stoppingDistance = attackRange * 0.15f;

        // A target given through SetTarget before Start is kept, and the tag lookup is skipped.
        if (m_Target == null)
        {
            // Find the Golem in the scene by its tag
            var golem = GameObject.FindWithTag("Golem");
            if (golem != null)
            {
                m_Target = golem.transform;
            }
            else
            {
                Debug.LogWarning("[MonsterMovement] Golem not found in scene.");
                // m_Target stays null, so Update does nothing until SetTarget is called.
                return;
            }
        }

        m_LastTargetPosition = m_Target.position;
        SetSurroundDestination();
    }

    public void SetTarget(Transform target)
    {
        // m_LastTargetPosition is reset to the new target, so the movement check does not fire.
        // The agent re-plans toward it when the update timer next runs out.
        m_Target = target;
        if (m_Target != null)
        {
            m_LastTargetPosition = m_Target.position;
        }
    }

    private bool IsWithinMeleeRange()
    {
        float attackRange = m_MeleeAttack != null ? m_MeleeAttack.AttackRange : 2f;
        // Full 3D distance, so height counts. The range falls back to 2 when there is no
        // MeleeAttackComponent.
        return Vector3.Distance(transform.position, m_Target.position) <= attackRange;
    }

    void Update()
    {
        if (m_Target == null)
        {
            return;
        }

        // The lock takes priority over everything else. Clearing the path keeps the agent from
        // resuming its old route when the lock ends.
        if (Time.time < m_KnockbackLockUntil)
        {
            m_Agent.isStopped = true;
            if (m_Agent.hasPath)
            {
                m_Agent.ResetPath();
            }
            return;
        }

        // Inside melee range: no obstacle avoidance, hold position.
        bool inMeleeRange = IsWithinMeleeRange();
        m_Agent.obstacleAvoidanceType = inMeleeRange ? ObstacleAvoidanceType.NoObstacleAvoidance : m_DefaultAvoidance;

        // Inside range the agent holds still. Update returns before UpdateRotation, so this script
        // keeps the last facing.
        if (inMeleeRange)
        {
            m_Agent.isStopped = true;
            if (m_Agent.hasPath)
            {
                m_Agent.ResetPath();
            }
            return;
        }

        // Outside melee range: move to a surround point around the target
        m_Agent.isStopped = false;

        if (ShouldRefreshDestination())
        {
            SetSurroundDestination();
        }

        UpdateRotation();
    }

    private bool ShouldRefreshDestination()
    {
        // 0.25 is 0.5 squared, so a target move of more than 0.5 units triggers a re-plan before
        // the timer runs out.
        if (Time.time >= m_NextDestinationUpdate)
            return true;

        // Re-plan quickly if the target moved enough to matter.
        return (m_Target.position - m_LastTargetPosition).sqrMagnitude > 0.25f;
    }

    /// <summary>
    /// Surround: stay at melee engage distance from the target position,
    /// on the side this monster currently approaches from.
    /// </summary>
    private void SetSurroundDestination()
    {
        float interval = m_Config != null ? m_Config.DestinationUpdateInterval : 0.25f;
        float attackRange = m_MeleeAttack != null ? m_MeleeAttack.AttackRange : 2f;
        // Capped at 85% of attack range: with a range of 2 and a configured distance of 3, the
        // point is 1.7 from the target, which lies inside melee range.
        float surroundDistance = m_Config != null
            ? Mathf.Min(m_Config.SurroundDistance, attackRange * 0.85f)
            : attackRange * 0.85f;

        // Both the timer and the reference position reset on every plan, including plans triggered
        // by movement.
        m_NextDestinationUpdate = Time.time + interval;
        m_LastTargetPosition = m_Target.position;

        Vector3 pivot = m_Target.position;

        // Preserve lateral approach: keep the side we are currently on relative to the target.
        Vector3 ownDir = transform.position - pivot;
        ownDir.y = 0f;
        // When standing on the pivot, forward is used instead, so a zero vector is never
        // normalized.
        if (ownDir.sqrMagnitude < MinDirectionSqrMagnitude)
            ownDir = transform.forward;

        Vector3 surroundPoint = pivot + ownDir.normalized * surroundDistance;

        // Snaps to the nearest NavMesh point within 2 units. If none is found, the raw point is
        // used.
        if (NavMesh.SamplePosition(surroundPoint, out NavMeshHit hit, 2f, NavMesh.AllAreas))
        {
            surroundPoint = hit.position;
        }

        m_Agent.SetDestination(surroundPoint);
    }

    private void UpdateRotation()
    {
        Vector3 lookDir = ResolveLookDirection();
        lookDir.y = 0f;

        // Skips turning when there is no horizontal direction, so LookRotation never gets a
        // near-zero vector.
        if (lookDir.sqrMagnitude < MinDirectionSqrMagnitude)
            return;

        Quaternion lookRot = Quaternion.LookRotation(lookDir.normalized);
        // Turns by at most angularSpeed degrees per second, scaled by the frame time.
        transform.rotation = Quaternion.RotateTowards(
            transform.rotation,
            lookRot,
            m_Agent.angularSpeed * Time.deltaTime
        );
    }

    private Vector3 ResolveLookDirection()
    {
        Vector3 fallbackLook = m_Target.position - transform.position;
        fallbackLook.y = 0f;

        float attackRange = m_MeleeAttack != null ? m_MeleeAttack.AttackRange : 2f;
        // Within attack range plus 0.5 (2.5 units for a range of 2), the monster faces the target.
        // Beyond that it faces its velocity when moving, and otherwise the target.
        if (fallbackLook.sqrMagnitude <= (attackRange + 0.5f) * (attackRange + 0.5f))
        {
            return fallbackLook;
        }

        Vector3 velocity = m_Agent.velocity;
        velocity.y = 0f;
        if (velocity.sqrMagnitude >= MovementFacingSpeedThreshold)
        {
            return velocity;
        }

        return fallbackLook;
    }

    public void ApplyKnockbackFrom(Vector3 source, float distance)
    {
        if (m_KnockbackRoutine != null)
        {
            // A new push cancels the running one and starts again from the current position.
            StopCoroutine(m_KnockbackRoutine);
            // A stopped coroutine need not run its finally block, so the agent gets back the
            // updatePosition saved by the first push before the new push saves it again.
            m_Agent.updatePosition = m_AgentUpdatePosition;
        }

        m_KnockbackRoutine = StartCoroutine(KnockbackRoutine(source, distance));
    }

    private IEnumerator KnockbackRoutine(Vector3 source, float distance)
    {
        m_Agent.isStopped = true;
        if (m_Agent.hasPath)
        {
            m_Agent.ResetPath();
        }

        // The destination timer shares the lock time, so the first Update after the lock re-plans
        // at once.
        m_KnockbackLockUntil = Time.time + KnockbackDuration + KnockbackSettleDelay;
        m_NextDestinationUpdate = m_KnockbackLockUntil;

        Vector3 away = transform.position - source;
        away.y = 0f;
        if (away.sqrMagnitude < MinDirectionSqrMagnitude)
        {
            // When the source sits on the monster, it is pushed straight backwards.
            away = -transform.forward;
        }
        away.Normalize();

        Vector3 start = transform.position;
        Vector3 end = ResolveKnockbackEnd(start, away, distance);
        // Saved before disabling, so restoring returns the value from before this push. With
        // updatePosition off, the agent does not override the moving transform.
        m_AgentUpdatePosition = m_Agent.updatePosition;
        m_Agent.updatePosition = false;

        try
        {
            float elapsed = 0f;
            while (elapsed < KnockbackDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / KnockbackDuration;
                // Ease-out so the push reads as a sudden hit then a short settle.
                t = 1f - (1f - t) * (1f - t);
                transform.position = Vector3.Lerp(start, end, t);
                yield return null;
            }

            // Snaps to the exact end point. Warp brings the agent's own position there, since it
            // did not follow the transform during the slide.
            transform.position = end;
            if (m_Agent.isOnNavMesh)
            {
                m_Agent.Warp(end);
            }
        }
        finally
        {
            // Runs when the push ends; a push cut short by a new one is restored in
            // ApplyKnockbackFrom.
            m_Agent.updatePosition = m_AgentUpdatePosition;
            m_KnockbackRoutine = null;
            KnockbackCompleted?.Invoke();
        }
    }

    private Vector3 ResolveKnockbackEnd(Vector3 start, Vector3 away, float distance)
    {
        // Tries 100%, 75%, 50% and 25% of the distance, each sampled within half the distance. For
        // a distance of 4 that means points 4, 3, 2 and 1 units out, each with a radius of 2. If
        // every try fails, the monster stays at start.
        for (float scale = 1f; scale >= 0.25f; scale -= 0.25f)
        {
            Vector3 candidate = start + away * (distance * scale);
            if (NavMesh.SamplePosition(candidate, out NavMeshHit hit, distance * 0.5f, NavMesh.AllAreas))
            {
                return hit.position;
            }
        }

        return start;
    }
}
