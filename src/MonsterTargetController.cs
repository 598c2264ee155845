/*
 * Chooses what a monster chases and attacks, passing the same transform to both MonsterMovement
 * and MeleeAttackComponent. Monsters with no config, or whose config prefers the Golem, keep the
 * tag-based target found in MonsterMovement. All others become villager hunters: they lock onto
 * the nearest living villager and subscribe to its OnDeath. When that villager dies, the handler
 * is removed and the search runs again, falling back to the Golem once no living villager remains.
 * OnDestroy removes the handler from any villager still being watched.
 */
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;

public class MonsterTargetController : MonoBehaviour
{
    private MonsterMovement m_Movement;
    private MeleeAttackComponent m_Attack;
    private HealthComponent m_CurrentTargetHealth;
    private bool m_IsVillagerHunter;

    private void Awake()
    {
        // Movement is used directly by the targeting calls below, while the attack component is
        // optional and guarded with ?.
        m_Movement = GetComponent<MonsterMovement>();
        m_Attack = GetComponent<MeleeAttackComponent>();
    }

    private void Start()
    {
        var config = m_Movement != null ? m_Movement.Config : null;
        if (config == null || config.TargetPreference == MonsterTargetPreference.Golem)
        {
            return;
        }

        // This flag gates OnTargetDied, so the handler does nothing for Golem-preferring monsters.
        m_IsVillagerHunter = true;
        RetargetToNearestVillager();
    }

    private void OnDestroy()
    {
        UnsubscribeFromTarget();
    }

    private void OnTargetDied()
    {
        if (!m_IsVillagerHunter)
        {
            return;
        }

        // The handler is removed from the dead villager first, since SetVillagerTarget only
        // subscribes to the new one.
        UnsubscribeFromTarget();
        RetargetToNearestVillager();
    }

    private void RetargetToNearestVillager()
    {
        VillagerBehaviour nearest = FindNearestLivingVillager();
        if (nearest != null)
        {
            SetVillagerTarget(nearest);
            return;
        }

        FallbackToGolem();
    }

    private void SetVillagerTarget(VillagerBehaviour villager)
    {
        m_Movement.SetTarget(villager.transform);
        m_Attack?.SetTarget(villager.transform);

        m_CurrentTargetHealth = villager.GetComponent<HealthComponent>();
        if (m_CurrentTargetHealth != null)
        {
            m_CurrentTargetHealth.OnDeath += OnTargetDied;
        }
    }

    private void FallbackToGolem()
    {
        // The Golem's health is not watched, so after the fallback no further retargeting happens.
        m_CurrentTargetHealth = null;

        GameObject golem = GameObject.FindWithTag("Golem");
        if (golem == null)
        {
            // With no Golem present, movement and attack keep whatever target they already had.
            return;
        }

        m_Movement.SetTarget(golem.transform);
        m_Attack?.SetTarget(golem.transform);
    }

    private void UnsubscribeFromTarget()
    {
        if (m_CurrentTargetHealth != null)
        {
            m_CurrentTargetHealth.OnDeath -= OnTargetDied;
            m_CurrentTargetHealth = null;
        }
    }

    private VillagerBehaviour FindNearestLivingVillager()
    {
        VillagerBehaviour nearest = null;
        float nearestDistance = float.MaxValue;

        VillagerBehaviour[] villagers = FindObjectsByType<VillagerBehaviour>(FindObjectsSortMode.None);
        foreach (VillagerBehaviour villager in villagers)
        {
            if (villager == null)
            {
                continue;
            }

            // A villager is skipped if either its state or its HealthComponent says dead. One
            // without a HealthComponent is judged by its state alone.
            if (villager.CurrentState == VillagerStateId.Dead)
            {
                continue;
            }

            HealthComponent health = villager.GetComponent<HealthComponent>();
            if (health != null && health.IsDead)
            {
                continue;
            }

            // Straight-line distance. Ties keep the villager found first, and
            // FindObjectsSortMode.None fixes no order.
            float distance = Vector3.Distance(transform.position, villager.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = villager;
            }
        }

        return nearest;
    }
}
