using UnityEngine;

/// <summary>
/// Decides how the game ends: lost when Lose is called (the golem falls), won when the wave
/// system finishes its last wave. The first decision stands.
/// </summary>
public class GameDirector : MonoBehaviour
{
    public static GameDirector Current { get; private set; }

    public GameOutcome Outcome { get; private set; }

    private WaveSystem m_Waves;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        Current = null;
    }

    private void Awake()
    {
        Current = this;
    }

    private void Start()
    {
        // WavesBridge spawns the wave system first, so it is normally there already; Ready covers
        // one that wakes later.
        if (WaveSystem.Current != null)
        {
            Watch(WaveSystem.Current);
        }
        else
        {
            WaveSystem.Ready += OnWaveSystemReady;
        }
    }

    private void OnDestroy()
    {
        // Ready is static, so the handler must not outlive this director.
        WaveSystem.Ready -= OnWaveSystemReady;
        if (m_Waves != null)
        {
            m_Waves.AllWavesCompleted -= OnAllWavesCompleted;
        }

        if (Current == this)
        {
            Current = null;
        }
    }

    public void Lose(string reason)
    {
        Decide(GameOutcome.Lost, reason);
    }

    private void OnWaveSystemReady()
    {
        WaveSystem.Ready -= OnWaveSystemReady;
        Watch(WaveSystem.Current);
    }

    private void Watch(WaveSystem waves)
    {
        m_Waves = waves;
        m_Waves.AllWavesCompleted += OnAllWavesCompleted;
    }

    private void OnAllWavesCompleted()
    {
        Decide(GameOutcome.Won, "All waves cleared");
    }

    private void Decide(GameOutcome outcome, string reason)
    {
        if (Outcome != GameOutcome.Playing)
        {
            return;
        }

        Outcome = outcome;
        Debug.Log($"[GameDirector] Game {outcome}: {reason}");
    }
}
