using UnityEngine;

/// <summary>
/// Melee attack of a monster or the golem. Its stats live in the owner's RuntimeStats, filled from
/// the serialized values at Start.
/// A monster's hit lands at once. The golem's light and hard hits are only raised as events; the
/// damage waits until GolemAnimation reaches the impact point of the clip and releases it.
/// </summary>
[RequireComponent(typeof(HealthComponent))]
public class MeleeAttackComponent : MonoBehaviour
{
    [SerializeField] private AttackAgentType m_AgentType = AttackAgentType.Monster;
    [SerializeField] private float m_AttackDamage = 10f;
    [SerializeField] private float m_AttackRange = 2f;
    [SerializeField] private float m_AttackCooldown = 1f;

    [Header("Golem hard hit")]
    [SerializeField] private float m_SplashRadius = 3f;
    [SerializeField] private float m_SplashDamage = 20f;
    [SerializeField] private float m_HardHitCooldown = 3f;
    [SerializeField] private float m_KnockbackDistance = 2f;

    private HealthComponent m_Health;
    private Transform m_Target;
    private float m_NextAttackTime;
    private float m_NextHardHitTime;
    private bool m_LastHitWasHard;
    private HealthComponent m_PendingTarget;
    private bool m_HardHitPending;

    /// <summary>
    /// Null until Start has filled the stats, so readers such as GolemAnimation retry instead of
    /// reading zeros.
    /// </summary>
    public RuntimeStats Stats { get; private set; }
    /// <summary>
    /// The serialized range answers before Start, for MonsterMovement when its Start runs first.
    /// </summary>
    public float AttackRange => Stats != null ? Stats.attackRange : m_AttackRange;

    public event System.Action OnAttackPerformed;
    public event System.Action OnHardHitPerformed;

    private void Awake()
    {
        m_Health = GetComponent<HealthComponent>();
    }

    private void Start()
    {
        // Filled in Start: HealthComponent creates Stats in its own Awake, which may run after
        // this Awake.
        RuntimeStats stats = m_Health.Stats;
        stats.attackDamage = m_AttackDamage;
        stats.attackRange = m_AttackRange;
        stats.attackCooldown = m_AttackCooldown;
        stats.splashRadius = m_SplashRadius;
        stats.splashDamage = m_SplashDamage;
        stats.hardHitCooldown = m_HardHitCooldown;
        Stats = stats;
    }

    private void OnDisable()
    {
        // A swing cut off by death or disabling does not land afterwards.
        m_PendingTarget = null;
        m_HardHitPending = false;
    }

    private void Update()
    {
        // A monster killed earlier this frame is still here until the end of the frame.
        if (m_Health.IsDead || Time.time < m_NextAttackTime)
        {
            return;
        }

        HealthComponent target = ResolveTarget();
        if (target == null)
        {
            return;
        }

        if (m_AgentType == AttackAgentType.Monster)
        {
            m_NextAttackTime = Time.time + Stats.attackCooldown;
            target.TakeDamage(Stats.attackDamage);
            return;
        }

        // Hard hits alternate with light ones and also wait for their own cooldown.
        if (!m_LastHitWasHard && Time.time >= m_NextHardHitTime)
        {
            m_LastHitWasHard = true;
            m_HardHitPending = true;
            m_NextHardHitTime = Time.time + Stats.hardHitCooldown;
            // GolemAnimation stretches the HardHit clip over the hard-hit cooldown; a light swing
            // before then would replace the clip before its impact point.
            m_NextAttackTime = Time.time + Stats.hardHitCooldown;
            OnHardHitPerformed?.Invoke();
            return;
        }

        m_LastHitWasHard = false;
        m_PendingTarget = target;
        m_NextAttackTime = Time.time + Stats.attackCooldown;
        OnAttackPerformed?.Invoke();
    }

    public void SetTarget(Transform target)
    {
        m_Target = target;
    }

    public void ClearTarget()
    {
        m_Target = null;
    }

    /// <summary>
    /// Lands the golem's light hit on the target chosen at the swing, if it still lives.
    /// </summary>
    public void ApplyPendingDamage()
    {
        HealthComponent target = m_PendingTarget;
        m_PendingTarget = null;
        if (target != null && !target.IsDead)
        {
            target.TakeDamage(Stats.attackDamage);
        }
    }

    /// <summary>
    /// Lands the golem's hard hit: splash damage and knockback to every living enemy around it.
    /// GolemAnimation also plays HardHit as a reaction to heavy damage, so only a hit raised here
    /// deals damage.
    /// </summary>
    public void ApplyPendingHardHitDamage()
    {
        if (!m_HardHitPending)
        {
            return;
        }

        m_HardHitPending = false;
        Vector3 origin = transform.position;
        for (int i = Enemy.All.Count - 1; i >= 0; i--)
        {
            Enemy enemy = Enemy.All[i];
            if (enemy == null || Vector3.Distance(origin, enemy.transform.position) > Stats.splashRadius)
            {
                continue;
            }

            HealthComponent health = enemy.GetComponent<HealthComponent>();
            if (health == null || health.IsDead)
            {
                continue;
            }

            health.TakeDamage(Stats.splashDamage);
            MonsterMovement movement = enemy.GetComponent<MonsterMovement>();
            if (movement != null)
            {
                movement.ApplyKnockbackFrom(origin, m_KnockbackDistance);
            }
        }
    }

    /// <summary>
    /// The target set by SetTarget wins; otherwise a monster goes for the golem and the golem for
    /// the nearest living enemy. Null when that target is dead or out of range.
    /// </summary>
    private HealthComponent ResolveTarget()
    {
        if (m_Target != null)
        {
            return HittableOrNull(m_Target.GetComponentInParent<HealthComponent>());
        }

        if (m_AgentType == AttackAgentType.Monster)
        {
            GameObject golem = GameObject.FindWithTag("Golem");
            return golem != null ? HittableOrNull(golem.GetComponent<HealthComponent>()) : null;
        }

        HealthComponent nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (Enemy enemy in Enemy.All)
        {
            HealthComponent health = enemy != null ? HittableOrNull(enemy.GetComponent<HealthComponent>()) : null;
            if (health == null)
            {
                continue;
            }

            float distance = Vector3.Distance(transform.position, health.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = health;
            }
        }

        return nearest;
    }

    private HealthComponent HittableOrNull(HealthComponent health)
    {
        if (health == null || health.IsDead)
        {
            return null;
        }

        return Vector3.Distance(transform.position, health.transform.position) <= Stats.attackRange
            ? health
            : null;
    }
}
