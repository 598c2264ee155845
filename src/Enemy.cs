using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a monster. Keeps the static registry of live enemies that WaveSystem counts to end a
/// wave and the golem searches for its next target.
/// </summary>
public class Enemy : MonoBehaviour
{
    private static readonly List<Enemy> s_All = new List<Enemy>();

    public static IReadOnlyList<Enemy> All => s_All;

    private HealthComponent m_Health;

    /// <summary>
    /// Clears the registry at play start, so enemies of an earlier session are not counted when
    /// domain reload is off.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        s_All.Clear();
    }

    private void Awake()
    {
        m_Health = GetComponent<HealthComponent>();
        if (m_Health != null)
        {
            m_Health.OnDeath += HandleDeath;
        }
    }

    // Registered while enabled, so a destroyed enemy leaves the list when it is actually
    // destroyed (OnDisable runs then), not when Destroy is called.
    private void OnEnable()
    {
        s_All.Add(this);
    }

    private void OnDisable()
    {
        s_All.Remove(this);
    }

    private void OnDestroy()
    {
        if (m_Health != null)
        {
            m_Health.OnDeath -= HandleDeath;
        }
    }

    /// <summary>
    /// A dead monster is removed from the game, so it stops counting toward the wave.
    /// </summary>
    private void HandleDeath()
    {
        Destroy(gameObject);
    }
}
