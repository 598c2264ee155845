using UnityEngine;

/// <summary>
/// Monster configuration: the base agent values plus movement and target choice.
/// </summary>
[CreateAssetMenu(menuName = "Configs/Monster Config", fileName = "MonsterConfig")]
public class MonsterConfig : AgentConfig
{
    /// <summary>
    /// Applied to the NavMeshAgent speed when MonsterMovement starts.
    /// </summary>
    public float MoveSpeed => m_MoveSpeed;
    /// <summary>
    /// Seconds between timed destination refreshes while approaching the target.
    /// </summary>
    public float DestinationUpdateInterval => m_DestinationUpdateInterval;
    /// <summary>
    /// Distance from the target at which the monster stands; MonsterMovement caps it inside
    /// attack range.
    /// </summary>
    public float SurroundDistance => m_SurroundDistance;
    public MonsterTargetPreference TargetPreference => m_TargetPreference;

    [SerializeField] private float m_MoveSpeed = 3.5f;
    [SerializeField] private float m_DestinationUpdateInterval = 0.25f;
    [SerializeField] private float m_SurroundDistance = 1.5f;
    [SerializeField] private MonsterTargetPreference m_TargetPreference = MonsterTargetPreference.Golem;
}
