using TMPro;
using UnityEngine;

/// <summary>
/// Shows the player the state WaveSystem exposes: wave number and enemies left during a wave,
/// the countdown while preparation has a timer, and the end of all waves.
/// </summary>
public class WaveHud : MonoBehaviour
{
    [SerializeField] private TMP_Text m_Text;

    // LateUpdate, so the text shows the state after this frame's WaveSystem Update.
    private void LateUpdate()
    {
        if (m_Text == null)
        {
            return;
        }

        m_Text.text = BuildText(WaveSystem.Current);
    }

    private static string BuildText(WaveSystem waves)
    {
        if (waves == null)
        {
            return "";
        }

        switch (waves.Phase)
        {
            case WaveSystem.WavePhase.Wave:
                return $"Волна {waves.CurrentWave}/{waves.TotalWaves} — врагов: {waves.EnemiesRemaining}";
            case WaveSystem.WavePhase.Preparation:
                // Rounded up, so the last second shows 1 rather than 0.
                return waves.PreparationHasTimer
                    ? $"Следующая волна через {Mathf.CeilToInt(waves.PreparationTimeRemaining)} с"
                    : "Подготовка к следующей волне";
            case WaveSystem.WavePhase.Completed:
                return "Все волны отбиты!";
            default:
                return "";
        }
    }
}
