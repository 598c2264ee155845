/*
 * Tracks an agent's hit points, seeding both the maximum and the current value from the serialized
 * config in Awake and keeping the changeable maximum in a RuntimeStats instance. TakeDamage, Heal
 * and IncreaseMaxHealth adjust CurrentHealth and each raises OnHealthChanged with (current, max).
 * Damage that brings health to zero or below goes through Die, which latches IsDead, zeroes
 * health, then raises OnHealthChanged and OnDeath. Once dead, every mutator returns early with
 * only a log line.
 */
using UnityEngine;

/// <summary>
/// Reusable component providing health management for any agent or entity.
/// Delegates base values to RuntimeStats and AgentConfig.
/// Emits events: OnHealthChanged, OnDeath.
/// Requires Die() to be idempotent (safe for multiple calls).
/// </summary>
public class HealthComponent : MonoBehaviour
{
    [SerializeField] private AgentConfig m_AgentConfig;

    public RuntimeStats Stats { get; private set; }
    public float CurrentHealth { get; private set; }
    /// <summary>
    /// Reads Stats first so that IncreaseMaxHealth changes are seen. Before Awake creates Stats, it
    /// falls back to the config value, or to 0 when no config is assigned.
    /// </summary>
    public float MaxHealth => Stats?.maxHealth ?? (m_AgentConfig != null ? m_AgentConfig.MaxHealth : 0f);
    public bool IsDead { get; private set; }

    public event System.Action<float, float> OnHealthChanged;
    public event System.Action OnDeath;

    private void Awake()
    {
        // With no config assigned, max and current health both start at 0, so the first TakeDamage
        // call, even with 0, kills.
        float baseMaxHealth = m_AgentConfig != null ? m_AgentConfig.MaxHealth : 0f;
        Stats = new RuntimeStats(baseMaxHealth);
        CurrentHealth = baseMaxHealth;
    }

    public void TakeDamage(float amount)
    {
        if (IsDead)
        {
            Debug.Log($"[{nameof(HealthComponent)}] {name} blocked damage (already dead): {amount}");
            return;
        }

        float oldHealth = CurrentHealth;
        // Not clamped here: 100 HP taking 130 goes to -30, and Die later sets it to 0.
        CurrentHealth -= amount;
        Debug.Log($"[{nameof(HealthComponent)}] {name} takes {amount} damage: {oldHealth} -> {CurrentHealth} HP");
        
        // Raised before the death check, so listeners see a lethal hit twice: first with the
        // negative value, then with 0 from Die.
        OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        
        if (CurrentHealth <= 0f)
        {
            Die();
        }
    }

    public void Die()
    {
        // The IsDead latch makes repeat calls no-ops, so OnDeath fires at most once per component.
        if (IsDead)
        {
            Debug.Log($"[HealthComponent] {name} Die() called but already dead (idempotent)");
            return;
        }

        IsDead = true;
        CurrentHealth = 0f;
        
        Debug.Log($"[HealthComponent] {name} dies");
        OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        // Comes after the health event, so OnDeath handlers already see CurrentHealth at 0.
        OnDeath?.Invoke();
    }

    public void Heal(float amount)
    {
        if (IsDead)
        {
            Debug.Log($"[{nameof(HealthComponent)}] {name} blocked heal (dead): {amount}");
            return;
        }

        float oldHealth = CurrentHealth;
        // Capped at MaxHealth: at 95 of 100, Heal(20) gives 100.
        CurrentHealth = Mathf.Min(CurrentHealth + amount, MaxHealth);
        
        Debug.Log($"[{nameof(HealthComponent)}] {name} heals {amount}: {oldHealth} -> {CurrentHealth} HP");
        OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
    }

    /// <summary>
    /// Increases max health and proportionally increases current health by the same amount.
    /// </summary>
    public void IncreaseMaxHealth(float amount)
    {
        if (IsDead)
        {
            Debug.Log($"[{nameof(HealthComponent)}] {name} blocked IncreaseMaxHealth (dead): {amount}");
            return;
        }

        // Both values grow by the same amount, so the missing health is unchanged: 60/100 plus 50
        // becomes 110/150. Stats exists only after Awake has run.
        Stats.maxHealth += amount;
        CurrentHealth += amount;

        Debug.Log($"[{nameof(HealthComponent)}] {name} max HP increased by {amount}: " +
                  $"MaxHealth={MaxHealth}, CurrentHealth={CurrentHealth}");
        OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
    }

    /// <summary>
    /// Debug methods for testing via Inspector context menus.
    /// </summary>
    [ContextMenu("Debug / Take 10 Damage")]
    private void DebugTakeDamage()
    {
        Debug.Log($"[{nameof(HealthComponent)}] Debug: Taking 10 damage (current HP: {CurrentHealth})");
        // Goes through the public path, so the dead-guard and the events behave exactly as they do
        // in play.
        TakeDamage(10f);
        Debug.Log($"[{nameof(HealthComponent)}] Debug: After damage HP: {CurrentHealth}, IsDead: {IsDead}");
    }

    [ContextMenu("Debug / Die")]
    private void DebugDie()
    {
        Debug.Log($"[{nameof(HealthComponent)}] Debug: Forcing death (current HP: {CurrentHealth})");
        Die();
        Debug.Log($"[{nameof(HealthComponent)}] Debug: After death HP: {CurrentHealth}, IsDead: {IsDead}");
    }

    [ContextMenu("Debug / Heal 20")]
    private void DebugHeal()
    {
        Debug.Log($"[{nameof(HealthComponent)}] Debug: Healing 20 (current HP: {CurrentHealth})");
        Heal(20f);
        Debug.Log($"[{nameof(HealthComponent)}] Debug: After heal HP: {CurrentHealth}, IsDead: {IsDead}");
    }
}
