/// <summary>
/// Plain C# data class containing all runtime-modifiable stats.
/// Initialized from AgentConfig base values and managed by individual components.
/// </summary>
public class RuntimeStats
{
    // Melee stats
    public float attackDamage;
    public float attackRange;
    public float attackCooldown;

    // Movement stats
    public float moveSpeed;

    // Health stats
    public float maxHealth;

    // Splash stats
    public float splashRadius;
    public float splashDamage;

    // Hard hit stats
    public float hardHitCooldown;

    /// <summary>
    /// Only maxHealth is set here; all other stats start at 0 until a component sets them.
    /// </summary>
    public RuntimeStats(float _maxHealth)
    {
        maxHealth = _maxHealth;
    }
}
