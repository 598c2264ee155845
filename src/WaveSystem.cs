/*
 * Runs a wave-defence loop. Each wave raises the wave number and switches to the defence theme. It
 * then spawns golem-hunters and then villager-hunters over time around the map's monster spawn
 * point. The wave ends once the static Enemy registry is empty, or when EndWave is called. Between
 * waves, a preparation phase either counts down or waits for EndPreparation, until the last wave
 * ends and the phase becomes Completed. Update polls both phases each frame, spawnPending keeps a
 * wave from ending before its spawning finishes, and coroutines handle delayed spawning and the
 * crossfade of two looping themes plus a random monster ambience.
 */
using System.Collections;
using Project.Source.Core;
using Project.Source.Map;
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;

/// <summary>
/// Wave defence loop driven by how many enemies are still alive.
///
/// Counts living enemies through the static <see cref="Enemy.All"/> registry.
///
/// Flow:  Idle -> Wave (enemy/villager-hunter spawning and counting) ->
/// Preparation (optional countdown) -> next wave -> ... -> Completed.
/// </summary>
public class WaveSystem : MonoBehaviour
{
    /// <summary>
    /// Spawn delay used only by TryStartFirstWaveIfNoAvailableVillagers; the wave itself still
    /// begins at once.
    /// </summary>
    private const float FirstWaveStartDelay = 5f;

    public enum WavePhase { Idle, Wave, Preparation, Completed }

    // ----------------------------------------------------------------- Config

    [Header("Wave content")]
    public string enemyPrefabId = "Enemy";
    [Tooltip("Fallback enemy count when enemiesPerWaveCounts has no entry for a wave.")]
    public int enemiesPerWave = 5;

    [Tooltip("Per-wave enemy counts. Element 0 = wave 1, element 1 = wave 2, ...\nFalls back to enemiesPerWave when the array is empty or shorter than the wave number.")]
    public int[] enemiesPerWaveCounts;

    [Tooltip("Seconds between each enemy spawn within a single wave.")]
    public float spawnInterval = 0.75f;

    [Header("Villager-hunter monsters")]
    [Tooltip("Prefab name for monsters that target villagers instead of the golem.")]
    public string villagerHunterPrefabId = "Enemy";

    [Tooltip("Fallback villager-hunter count when villagerHuntersPerWaveCounts has no entry for a wave.\nSet to 0 to disable villager-hunters entirely.")]
    public int villagerHuntersPerWave = 0;

    [Tooltip("Per-wave villager-hunter counts. Element 0 = wave 1, element 1 = wave 2, ...\nFalls back to villagerHuntersPerWave when the array is empty or shorter than the wave number.")]
    public int[] villagerHuntersPerWaveCounts;

    [Header("Waves")]
    public int totalWaves = 5;
    [Tooltip("Spawn wave 1 automatically when the scene starts.")]
    public bool autoStart = true;

    [Tooltip("Optional per-wave delay in seconds before the ENEMIES spawn.\nThe wave itself starts immediately (flash fires); only the enemies are delayed.\nElement 0 = wave 1, element 1 = wave 2, ...  Empty/0 = no delay.")]
    public float[] waveStartDelays;

    [Header("Wave end behaviour")]
    [Tooltip("ON: the wave ends by itself once every enemy is dead.\nOFF: the wave keeps going until you call EndWave() yourself.")]
    public bool endWaveWhenAllEnemiesDead = true;

    [Header("Preparation behaviour")]
    [Tooltip("ON: the preparation phase counts down.\nOFF: no timer at all - the next wave only starts when you call EndPreparation().")]
    public bool usePreparationTimer = true;
    [Tooltip("Length of the preparation countdown, in seconds.")]
    public float preparationDuration = 15f;
    [Tooltip("ON: the next wave starts automatically when the timer hits zero.\nOFF: the timer hits zero and waits there until you call EndPreparation().")]
    public bool startNextWaveWhenTimerEnds = true;

    [Header("Where enemies appear (fallback if no SpawnArea is in the scene)")]
    [Tooltip("Used only when there is no SpawnArea object in the scene.")]
    public Vector3 spawnPoint = new Vector3(5f, 0f, 5f);
    /// <summary>
    /// GetSpawnPosition applies this around MapContext.MonsterSpawnPoint, so with 1.5 each spawn
    /// lands up to 1.5 units off on X and Z, inside a 3 by 3 square.
    /// </summary>
    [Tooltip("Half the side of the fallback square spawn region.")]
    public float spawnSpread = 1.5f;

    [Header("Background themes")]
    [SerializeField] private AudioSource _preparationTheme;
    [SerializeField] private AudioSource _defenseTheme;
    /// <summary>
    /// Shared by crossfades and the final fade-out; it is clamped to at least 0.01 seconds when
    /// used, so zero or negative values give a near-instant switch.
    /// </summary>
    [SerializeField] private float _themeCrossfadeDuration = 2f;

    [Header("Monster wave ambience")]
    [SerializeField] private AudioSource[] _monsterWaveSources;

    // ------------------------------------------------------------------ State

    public static WaveSystem Current { get; private set; }
    /// <summary>
    /// Static, and raised from Awake right after Current is set, so handlers can already read
    /// Current.
    /// </summary>
    public static event System.Action Ready;
    public WavePhase Phase { get; private set; } = WavePhase.Idle;
    /// <summary>
    /// Villager orders are allowed before the first wave and between waves, never during a wave or
    /// after completion.
    /// </summary>
    public bool AllowsVillagerOrders => Phase == WavePhase.Idle || Phase == WavePhase.Preparation;

    public int CurrentWave { get; private set; }
    public int TotalWaves => totalWaves;
    /// <summary>
    /// True during the last wave and afterwards, because CurrentWave is incremented as a wave
    /// begins.
    /// </summary>
    public bool IsFinalWave => CurrentWave >= totalWaves;

    /// <summary>
    /// Counts every live entry in the static Enemy registry, so enemies spawned by anything else
    /// also keep a wave open.
    /// </summary>
    public int EnemiesRemaining => Enemy.All.Count;
    /// <summary>
    /// The planned total for the wave, set when it begins and again when its spawning starts; it is
    /// not a live count.
    /// </summary>
    public int WaveEnemyCount { get; private set; }

    public bool PreparationHasTimer { get; private set; }
    public float PreparationTimeRemaining { get; private set; }

    /// <summary>
    /// True from BeginWave until the spawn routine finishes. While it is set, Update will not end
    /// the wave, because the registry is empty during a start delay and can be empty between early
    /// spawns.
    /// </summary>
    private bool spawnPending;
    private Coroutine _spawnCoroutine;
    /// <summary>
    /// The theme playing or fading in; used to skip a crossfade to the same theme and to know what
    /// to fade out.
    /// </summary>
    private AudioSource _activeTheme;
    private AudioSource _activeMonsterAmbience;
    /// <summary>
    /// Inspector volumes captured in PrepareThemes; fades rise to them, and stopped themes are
    /// reset to them.
    /// </summary>
    private float _preparationThemeVolume;
    private float _defenseThemeVolume;
    /// <summary>
    /// Only one theme fade runs at a time; starting another stops this one where it is.
    /// </summary>
    private Coroutine _themeCrossfade;

    // ----------------------------------------------------------------- Events

    public event System.Action<int> WaveStarted;
    public event System.Action EnemiesSpawned;
    public event System.Action WaveEnded;
    public event System.Action PreparationStarted;
    public event System.Action PreparationEnding;
    public event System.Action AllWavesCompleted;

    // ------------------------------------------------------------------ Unity

    private void Awake()
    {
        Current = this;
        EnsureMonsterWaveSources();
        Ready?.Invoke();
    }

    private void Start()
    {
        // Volumes must be captured before any fade, because CrossfadeTheme sets its target to zero
        // before raising it.
        PrepareThemes();

        if (autoStart)
            Begin();
        else if (Phase == WavePhase.Idle)
            CrossfadeToTheme(_preparationTheme, _preparationThemeVolume);
    }

    private void Update()
    {
        if (Phase == WavePhase.Wave)
        {
            // With endWaveWhenAllEnemiesDead off, the wave only ends through EndWave.
            if (endWaveWhenAllEnemiesDead && !spawnPending && EnemiesRemaining == 0)
                EndWave();
        }
        else if (Phase == WavePhase.Preparation && PreparationHasTimer)
        {
            // Counts down by scaled frame time; 15 seconds at 60 fps takes about 900 frames.
            PreparationTimeRemaining -= Time.deltaTime;
            if (PreparationTimeRemaining <= 0f)
            {
                PreparationTimeRemaining = 0f;
                // Clearing the flag stops the countdown from firing again, so with
                // startNextWaveWhenTimerEnds off the timer rests at zero until EndPreparation.
                PreparationHasTimer = false;
                if (startNextWaveWhenTimerEnds) StartNextWave();
            }
        }
    }

    // --------------------------------------------------------- Control (API)

    public void Begin() => StartNextWave();

    public void StartNextWave()
    {
        // PreparationEnding is raised only when leaving a preparation phase, not for the first
        // wave from Idle.
        if (Phase == WavePhase.Preparation)
            PreparationEnding?.Invoke();

        // Looks up the delay for the wave about to begin: with CurrentWave at 2 this reads
        // waveStartDelays[2], the entry for wave 3.
        StartWave(DelayForWave(CurrentWave + 1));
    }

    public float DelayForWave(int waveNumber)
    {
        // Waves are 1-based and the array 0-based. A null array, a missing entry or a wave below 1
        // gives no delay, and negative entries clamp to zero.
        int index = waveNumber - 1;
        if (waveStartDelays != null && index >= 0 && index < waveStartDelays.Length)
            return Mathf.Max(0f, waveStartDelays[index]);
        return 0f;
    }

    public void StartWave(float delay)
    {
        // Ignored while a wave runs, after completion, or once every configured wave has started,
        // so repeated calls cannot stack waves.
        if (Phase == WavePhase.Wave || Phase == WavePhase.Completed || CurrentWave >= totalWaves)
            return;

        BeginWave();

        // The wave starts now either way; only the spawning waits, and spawnPending stops the
        // empty registry from ending it early.
        if (delay <= 0f) SpawnEnemies();
        else StartCoroutine(SpawnEnemiesAfter(delay));
    }

    public void StartWaveAfter(float delay) => StartWave(delay);
    public void StartWave() => StartWave(0f);

    public void TryStartFirstWaveIfNoAvailableVillagers()
    {
        // Applies only before the very first wave.
        if (Phase != WavePhase.Idle || CurrentWave != 0)
            return;

        if (CountAvailableVillagers() > 0)
            return;

        StartWave(FirstWaveStartDelay);
    }

    private void BeginWave()
    {
        CurrentWave++;
        // Includes both kinds: counts {3} with a villager-hunter fallback of 2 give wave 1 a total
        // of 5.
        WaveEnemyCount = EnemyCountForWave(CurrentWave) + VillagerHunterCountForWave(CurrentWave);

        // Clearing the timer here means no countdown keeps running, whichever entry point started
        // the wave.
        PreparationTimeRemaining = 0f;
        PreparationHasTimer = false;
        Phase = WavePhase.Wave;
        spawnPending = true;

        Debug.Log($"[WaveSystem] Wave {CurrentWave}/{totalWaves} started.");
        WaveStarted?.Invoke(CurrentWave);
        CrossfadeToTheme(_defenseTheme, _defenseThemeVolume);
    }

    private void SpawnEnemies()
    {
        // Only one spawn routine runs at a time; a second call restarts spawning from the
        // beginning.
        StopSpawnCoroutines();
        _spawnCoroutine = StartCoroutine(SpawnEnemiesRoutine());
    }

    private IEnumerator SpawnEnemiesRoutine()
    {
        int golemHunterCount = EnemyCountForWave(CurrentWave);
        int villagerHunterCount = VillagerHunterCountForWave(CurrentWave);
        WaveEnemyCount = golemHunterCount + villagerHunterCount;

        for (int i = 0; i < golemHunterCount; i++)
        {
            // Stops as soon as the wave has been ended mid-routine; EndWave has already moved the
            // phase on.
            if (Phase != WavePhase.Wave) yield break;
            SpawnSingleEnemy();
            // Waits only between spawns, not after the last one. Five enemies at 0.75 seconds take
            // 3 seconds, and the villager-hunter loop starts right after the last golem-hunter.
            if (i < golemHunterCount - 1 && spawnInterval > 0f)
                yield return new WaitForSeconds(spawnInterval);
        }

        for (int i = 0; i < villagerHunterCount; i++)
        {
            if (Phase != WavePhase.Wave) yield break;
            SpawnSingleVillagerHunter();
            if (i < villagerHunterCount - 1 && spawnInterval > 0f)
                yield return new WaitForSeconds(spawnInterval);
        }

        // From here, Update may end the wave once the registry is empty.
        spawnPending = false;
        Debug.Log($"[WaveSystem] Wave {CurrentWave} enemies spawned ({golemHunterCount} golem-hunters, {villagerHunterCount} villager-hunters).");
        EnemiesSpawned?.Invoke();
        // Ambience starts only once every enemy of the wave has been spawned.
        PlayMonsterAmbience();
        _spawnCoroutine = null;
    }

    private void SpawnSingleEnemy()
    {
        // A failed spawn is skipped without retry, so fewer enemies than WaveEnemyCount can
        // appear.
        NavMeshAgent enemy = Game.Spawn<NavMeshAgent>(enemyPrefabId);
        if (enemy == null)
            return;

        enemy.Warp(GetSpawnPosition());
    }

    private void SpawnSingleVillagerHunter()
    {
        NavMeshAgent enemy = Game.Spawn<NavMeshAgent>(villagerHunterPrefabId);
        if (enemy == null)
            return;

        enemy.Warp(GetSpawnPosition());
    }

    /// <summary>
    /// Counts {3, 0, -2} give wave 1 three, wave 2 none, wave 3 zero after clamping, and wave 4 the
    /// fallback enemiesPerWave, which is not clamped.
    /// </summary>
    private int EnemyCountForWave(int waveNumber)
    {
        int index = waveNumber - 1;
        if (enemiesPerWaveCounts != null && index >= 0 && index < enemiesPerWaveCounts.Length)
            return Mathf.Max(0, enemiesPerWaveCounts[index]);
        return enemiesPerWave;
    }

    private int VillagerHunterCountForWave(int waveNumber)
    {
        int index = waveNumber - 1;
        if (villagerHuntersPerWaveCounts != null && index >= 0 && index < villagerHuntersPerWaveCounts.Length)
            return Mathf.Max(0, villagerHuntersPerWaveCounts[index]);
        return villagerHuntersPerWave;
    }

    private static int CountAvailableVillagers()
    {
        // Includes inactive objects; the loop below skips destroyed entries and villagers that
        // report themselves unavailable.
        VillagerBehaviour[] villagers = FindObjectsByType<VillagerBehaviour>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);

        int count = 0;
        foreach (VillagerBehaviour villager in villagers)
        {
            if (villager == null || !villager.IsAvailableForWaveStart)
                continue;

            count++;
        }

        return count;
    }

    private void StopSpawnCoroutines()
    {
        if (_spawnCoroutine != null) { StopCoroutine(_spawnCoroutine); _spawnCoroutine = null; }
    }

    private IEnumerator SpawnEnemiesAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Re-checks the state after the wait, since the wave may have been ended during the delay.
        if (Phase == WavePhase.Wave && spawnPending) SpawnEnemies();
    }

    public void EndWave()
    {
        if (Phase != WavePhase.Wave) return;
        // Spawning stops before the clear, so no new enemy appears after it.
        StopSpawnCoroutines();

        // Enemies still alive when a wave is ended by hand are destroyed rather than carried into
        // preparation.
        ClearRemainingEnemies();
        StopMonsterAmbience();
        WaveEnded?.Invoke();

        // The final wave moves to Completed and fades the music out; any earlier wave goes into
        // preparation.
        if (CurrentWave >= totalWaves)
        {
            Phase = WavePhase.Completed;
            Debug.Log($"[WaveSystem] All {totalWaves} waves complete.");
            AllWavesCompleted?.Invoke();
            FadeOutActiveTheme();
        }
        else
        {
            StartPreparation();
        }
    }

    /// <summary>
    /// Sets Preparation from any phase, reading the timer settings at this moment.
    /// </summary>
    public void StartPreparation()
    {
        Phase = WavePhase.Preparation;
        PreparationHasTimer = usePreparationTimer;
        // Without a timer the remaining time stays zero and Update never counts down.
        PreparationTimeRemaining = usePreparationTimer ? preparationDuration : 0f;

        Debug.Log(usePreparationTimer
            ? $"[WaveSystem] Preparation: {preparationDuration:0}s."
            : "[WaveSystem] Preparation (no timer) - call EndPreparation() to continue.");
        PreparationStarted?.Invoke();
        CrossfadeToTheme(_preparationTheme, _preparationThemeVolume);
    }

    public void EndPreparation()
    {
        // Ignored outside preparation; otherwise it ends preparation early, even with time left on
        // the timer.
        if (Phase != WavePhase.Preparation) return;
        StartNextWave();
    }

    private Vector3 GetSpawnPosition()
    {
        // The offset is random on X and Z only, so every spawn keeps the spawn point's height.
        return MapContext.MonsterSpawnPoint
            + new Vector3(Random.Range(-spawnSpread, spawnSpread), 0f, Random.Range(-spawnSpread, spawnSpread));
    }

    private void ClearRemainingEnemies()
    {
        // Walks backwards so indices stay valid if entries leave the registry during the loop.
        for (int i = Enemy.All.Count - 1; i >= 0; i--)
        {
            Enemy enemy = Enemy.All[i];
            if (enemy != null)
                Destroy(enemy.gameObject);
        }
    }

    private void OnDestroy()
    {
        // Clears the static reference only if no newer instance has replaced it.
        if (Current == this)
            Current = null;
    }

    private void EnsureMonsterWaveSources()
    {
        // An inspector-assigned array takes precedence over the search.
        if (_monsterWaveSources != null && _monsterWaveSources.Length > 0)
            return;

        System.Collections.Generic.List<AudioSource> found = new System.Collections.Generic.List<AudioSource>();
        foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true))
        {
            if (source.gameObject.name.StartsWith("sound_monster"))
                found.Add(source);
        }

        _monsterWaveSources = found.ToArray();
    }

    private void PrepareThemes()
    {
        AudioSourceMixer.ConfigureLooping(_preparationTheme, true);
        AudioSourceMixer.ConfigureLooping(_defenseTheme, true);

        if (_preparationTheme != null)
            _preparationThemeVolume = _preparationTheme.volume;
        if (_defenseTheme != null)
            _defenseThemeVolume = _defenseTheme.volume;
    }

    private void PlayMonsterAmbience()
    {
        // The previous wave's ambience is stopped first, so only one plays at a time.
        StopMonsterAmbience();
        _activeMonsterAmbience = AudioSourceMixer.PickRandom(_monsterWaveSources);
        AudioSourceMixer.PlayLooping(_activeMonsterAmbience, true);
    }

    private void StopMonsterAmbience()
    {
        _activeMonsterAmbience?.Stop();
        _activeMonsterAmbience = null;
    }

    private void CrossfadeToTheme(AudioSource target, float targetVolume)
    {
        if (target == null)
            return;

        if (_themeCrossfade != null)
            StopCoroutine(_themeCrossfade);

        _themeCrossfade = StartCoroutine(CrossfadeTheme(target, targetVolume));
    }

    private void FadeOutActiveTheme()
    {
        if (_activeTheme == null)
            return;

        if (_themeCrossfade != null)
            StopCoroutine(_themeCrossfade);

        _themeCrossfade = StartCoroutine(FadeOutTheme(_activeTheme));
    }

    private IEnumerator CrossfadeTheme(AudioSource target, float targetVolume)
    {
        // Fading to the theme that is already active does nothing.
        if (_activeTheme == target)
        {
            _themeCrossfade = null;
            yield break;
        }

        AudioSource from = _activeTheme;
        float fromVolume = from != null ? from.volume : 0f;
        // Known themes return to their captured volume after stopping, so a half-faded theme comes
        // back at full level next time; any other source keeps its current volume.
        float fromRestVolume = from == _preparationTheme
            ? _preparationThemeVolume
            : from == _defenseTheme
                ? _defenseThemeVolume
                : fromVolume;

        AudioSourceMixer.ConfigureLooping(target, true);
        target.volume = 0f;
        if (target.clip != null)
            target.Play();

        // Set as the fade starts, so a fade that interrupts this one fades the target out rather
        // than taking it for already playing.
        _activeTheme = target;

        // With duration 2, from at 0.8 and target 0.6, after 1 second from is at 0.4 and target at
        // 0.3; Lerp clamps t, so overshoot on the last frame stays in range.
        float duration = Mathf.Max(_themeCrossfadeDuration, 0.01f);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            if (from != null)
                from.volume = Mathf.Lerp(fromVolume, 0f, t);

            target.volume = Mathf.Lerp(0f, targetVolume, t);
            yield return null;
        }

        if (from != null)
        {
            from.Stop();
            from.volume = fromRestVolume;
        }

        target.volume = targetVolume;
        _themeCrossfade = null;
    }

    private IEnumerator FadeOutTheme(AudioSource source)
    {
        float startVolume = source.volume;
        // Restores the captured volume after stopping, as in CrossfadeTheme.
        float restVolume = source == _preparationTheme
            ? _preparationThemeVolume
            : source == _defenseTheme
                ? _defenseThemeVolume
                : startVolume;

        float duration = Mathf.Max(_themeCrossfadeDuration, 0.01f);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            source.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }

        source.Stop();
        source.volume = restVolume;
        // With no active theme, the next crossfade fades in with nothing to fade out.
        _activeTheme = null;
        _themeCrossfade = null;
    }
}

/// <summary>
/// Spawns the player, the <see cref="WaveSystem"/>, the wave HUD and the
/// game director.
/// </summary>
[StoneBridge]
public class WavesBridge : IStoneBridge
{
    /// <summary>
    /// Spawns the four objects by name in this order; the wave system sets WaveSystem.Current when
    /// it wakes.
    /// </summary>
    public void Install()
    {
        Game.Spawn("Player");
        Game.Spawn("WaveSystem");
        Game.Spawn("WaveHud");
        Game.Spawn("GameDirector");
    }
}
