using UnityEngine;

/// <summary>
/// Base ScriptableObject containing immutable agent configuration data.
/// Holds base values for health and other static properties.
/// </summary>
[CreateAssetMenu(menuName = "Configs/Agent Config", fileName = "AgentConfig")]
public class AgentConfig : ScriptableObject
{
    /// <summary>
    /// Base maximum copied into RuntimeStats when HealthComponent wakes.
    /// </summary>
    public float MaxHealth => m_MaxHealth;

    [SerializeField] private float m_MaxHealth = 100f;
}
