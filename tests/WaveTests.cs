/*
 * Exercises the wave system, monster behaviour and golem defence through the Play harness and
 * simulated time. Tests start a scene and push the game on by killing villagers or waves, or by
 * calling WaveSystem directly. They then check the phase, wave number, spawned enemy counts, HUD
 * text and game outcome. Other tests spawn single monsters to check targeting, knockback, the
 * golem's hard hit and how deaths are handled. The last two overwrite public WaveSystem fields to
 * check how per-wave counts, start delays and preparation settings are applied.
 */
using System.Linq;
using Project.Source.Core;
using Project.Source.UnitsBehaviour.Villager;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class WaveTests
{
    /// <summary>
    /// Counts live enemies whose movement config targets villagers, so a mixed wave can be split by
    /// kind.
    /// </summary>
    static int VillagerHunters => Enemy.All.Count(e => e.GetComponent<MonsterMovement>().Config.TargetPreference == MonsterTargetPreference.Villager);

    [Fact]
    public void Waves_FirstStartsWhenNoVillagerIsLeft_SpawnCountEndPreparationNextAndCompletion()
    {
        Play.Start();
        Play.Golem.GetComponent<MeleeAttackComponent>().enabled = false; // so every spawned monster can be counted
        WaveSystem waves = WaveSystem.Current;
        int completed = 0;
        waves.AllWavesCompleted += () => completed++;
        // The phase must stay Idle while any villager is alive; the 40 damage kills each one, and
        // killing the last starts wave 1.
        foreach (VillagerBehaviour villager in Play.Villagers)
        {
            Assert.Equal(WaveSystem.WavePhase.Idle, waves.Phase);
            Play.Health(villager).TakeDamage(40f);
        }
        Assert.Equal(WaveSystem.WavePhase.Wave, waves.Phase);
        Assert.Equal(1, waves.CurrentWave);
        // Spawning waits for a start delay: there are no enemies at 4.9 s and two by 5.8 s.
        Play.Run(4.9f);
        Assert.Empty(Enemy.All);
        Play.Run(0.9f);
        Assert.Equal(2, Enemy.All.Count);

        Play.KillWave();
        Assert.Equal(WaveSystem.WavePhase.Preparation, waves.Phase);
        // Preparation lasts 15 s: the game is still preparing at 14.9 s, and wave 2 has started by
        // 15.1 s.
        Play.Run(14.9f);
        Assert.Equal(WaveSystem.WavePhase.Preparation, waves.Phase);
        Play.Run(0.2f);
        Assert.Equal(2, waves.CurrentWave);
        Play.Run(2.5f);
        // After 2.5 s wave 2 has spawned four enemies, one of them a villager hunter.
        Assert.Equal((4, 1), (Enemy.All.Count, VillagerHunters));

        Play.KillWave();
        // EndPreparation skips the countdown and starts wave 3 at once.
        waves.EndPreparation();
        Assert.Equal(3, waves.CurrentWave);
        Play.KillWave();
        // After the third wave the phase is Completed and AllWavesCompleted has fired once. A
        // later StartWave is refused, leaving the phase and wave number unchanged.
        Assert.Equal(WaveSystem.WavePhase.Completed, waves.Phase);
        Assert.Equal(1, completed);
        waves.StartWave();
        Assert.Equal((WaveSystem.WavePhase.Completed, 3), (waves.Phase, waves.CurrentWave));
    }

    [Fact]
    public void Monsters_HuntersHitTheGolem_VillagerHuntersGoForNearestVillagerThenNextThenGolem()
    {
        Play.Start();
        // A plain enemy placed 1.5 units away hits the golem within 2 s, dropping it below the 300
        // health it is healed to in the defence test.
        Game.SpawnAt("Enemy", new Vector3(1.5f, 0, 0));
        Play.Run(2f);
        Assert.True(Play.Health(Play.Golem).CurrentHealth < 300f);

        var hunter = Game.SpawnAt("VillagerHunter", new Vector3(-14, 0, -14)).GetComponent<NavMeshAgent>();
        // In each round the hunter's destination must be within 2 units of the nearest living
        // villager. After that villager dies the hunter retargets within 0.3 s, and after three
        // deaths it heads for the golem.
        for (int left = 3; left > 0; left--)
        {
            VillagerBehaviour nearest = Play.Villagers.Where(v => v.CurrentState != VillagerStateId.Dead)
                .OrderBy(v => Vector3.Distance(v.transform.position, hunter.transform.position)).First();
            Play.Run(0.3f);
            Assert.True(Vector3.Distance(hunter.destination, nearest.transform.position) < 2f);
            Play.Health(nearest).Die();
        }
        Play.Run(0.3f);
        Assert.True(Vector3.Distance(hunter.destination, Play.Golem.transform.position) < 2f);
    }

    [Fact]
    public void Monsters_KnockbackPushesAwayFromTheSourceAndHoldsThenReleases()
    {
        Play.Start();
        var movement = Game.SpawnAt("Enemy", new Vector3(6, 0, 0)).GetComponent<MonsterMovement>();
        Play.Run(0.1f);
        Vector3 start = movement.transform.position;
        int completed = 0;
        movement.KnockbackCompleted += () => completed++;

        // The source is one unit to the left, so the push goes along +x; with strength 2 the
        // monster ends 2 units to the right after about 0.62 s, and KnockbackCompleted fires once.
        movement.ApplyKnockbackFrom(start - Vector3.right, 2f);
        Assert.True(movement.IsKnockbackActive);
        Play.Run(0.62f);
        Assert.False(movement.IsKnockbackActive);
        Assert.Equal(1, completed);
        Assert.Equal(start.x + 2f, movement.transform.position.x, 2);
        // The position holds for another 0.1 s; the monster is then released and moves, so x falls
        // below start + 1.9.
        Play.Run(0.1f);
        Assert.Equal(start.x + 2f, movement.transform.position.x, 2);
        Play.Run(1f);
        Assert.True(movement.transform.position.x < start.x + 1.9f);
    }

    [Fact]
    public void GolemDefence_HealsAtWaveStart_GoesForNearest_HardHitLandsAtImpactWithSplashKnockbackAndFx()
    {
        Play.Start();
        var golem = Play.Golem;
        // The golem takes 10 damage first so that StartWave's heal back to 300 can be seen.
        Play.Health(golem).TakeDamage(10f);
        GameObject near = Game.SpawnAt("Enemy", new Vector3(4, 0, 0)), far = Game.SpawnAt("Enemy", new Vector3(-8, 0, -8));
        // The near enemy's speed is zeroed both here and after the first frame so that it stays
        // put. The golem moving past x = 0.5 shows it chose this enemy over the far one.
        near.GetComponent<NavMeshAgent>().speed = 0f;
        float swing = -1f;
        golem.GetComponent<MeleeAttackComponent>().OnHardHitPerformed += () => swing = Time.time;

        WaveSystem.Current.StartWave();
        Assert.Equal(300f, Play.Health(golem).CurrentHealth);
        Assert.True(golem.IsDefending);
        Play.Run(0.1f);
        near.GetComponent<NavMeshAgent>().speed = 0f;
        Play.Run(0.4f);
        Assert.True(golem.transform.position.x > 0.5f);

        HealthComponent target = Play.Health(near.transform);
        // Steps up to 400 frames until the near enemy loses health. The damage must land at least
        // 0.4 s after the swing event, deal 15, start a knockback and spawn the effect, while the
        // far enemy stays at full health.
        for (int i = 0; i < 400 && target.CurrentHealth == target.MaxHealth; i++)
            Simulation.Step();
        Assert.True(swing > 0f && Time.time - swing >= 0.4f);
        Assert.Equal(target.MaxHealth - 15f, target.CurrentHealth);
        Assert.True(near.GetComponent<MonsterMovement>().IsKnockbackActive);
        Assert.Contains(Play.All<Transform>(), t => t.name == "hard_hit_fx(Clone)");
        Assert.Equal(Play.Health(far.transform).MaxHealth, Play.Health(far.transform).CurrentHealth);
    }

    [Fact]
    public void Deaths_VillagerAfterItsAnimation_MonsterAtOnce_GolemStops()
    {
        Play.Start();
        VillagerBehaviour villager = Play.Villagers[0];
        // The villager dies from 40 damage but stays for its death animation; Unity's bool test is
        // false once the object is destroyed, which happens between 1.9 s and 2.1 s.
        Play.Health(villager).TakeDamage(40f);
        Assert.Equal(VillagerStateId.Dead, villager.CurrentState);
        Play.Run(1.9f);
        Assert.True(villager);
        Play.Run(0.2f);
        Assert.False(villager);

        GameObject monster = Game.SpawnAt("Enemy", new Vector3(10, 0, 10));
        Play.Run(0.1f);
        // A monster is destroyed one step after a lethal hit and leaves Enemy.All.
        Play.Health(monster.transform).TakeDamage(50f);
        Simulation.Step();
        Assert.False(monster);
        Assert.Empty(Enemy.All);

        // A lethal hit disables the golem's behaviour, NavMeshAgent and melee attack.
        Play.Health(Play.Golem).TakeDamage(300f);
        Assert.False(Play.Golem.enabled || Play.Golem.GetComponent<NavMeshAgent>().enabled || Play.Golem.GetComponent<MeleeAttackComponent>().enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Outcome_LostWhenTheGolemFalls_WonAfterTheLastWave(bool golemFalls)
    {
        Play.Start();
        Assert.Equal(GameOutcome.Playing, GameDirector.Current.Outcome);
        // When the golem falls first, clearing every wave afterwards still leaves the outcome Lost
        // rather than Won.
        if (golemFalls)
            Play.Health(Play.Golem).TakeDamage(1000f);
        Play.ClearAllWaves();
        Assert.Equal(golemFalls ? GameOutcome.Lost : GameOutcome.Won, GameDirector.Current.Outcome);
    }

    [Fact]
    public void WaveHud_ShowsWaveAndEnemies_PreparationCountdown_AndTheEnd()
    {
        Play.Start();
        TMP_Text text = Play.Scene("WaveHud(Clone)").GetComponentInChildren<TMP_Text>();
        // The HUD is empty before any wave. It shows 15 s at the start of preparation, and 10 s
        // after 5.5 s, with 9.5 s left.
        Assert.Equal("", text.text);
        WaveSystem.Current.StartWave();
        Play.Run(0.8f);
        Assert.Equal("Волна 1/3 — врагов: 2", text.text);
        Play.KillWave();
        Assert.Equal("Следующая волна через 15 с", text.text);
        Play.Run(5.5f);
        Assert.Equal("Следующая волна через 10 с", text.text);
        Play.ClearAllWaves();
        Assert.Equal("Все волны отбиты!", text.text);
    }

    [Fact]
    public void WaveRules_CountsClampAndFallBack_DelaysHoldTheWave_SecondStartRefused()
    {
        Play.Start();
        WaveSystem waves = WaveSystem.Current;
        // Wave 1 uses -1 clamped to 0 plus 1 hunter, giving 1. Wave 2 uses 1 + 1 = 2. Wave 3 has
        // no array entry, so it falls back to 2 + 1 = 3. The delay of -3 s does not hold wave 1,
        // while wave 2 spawns nothing until 2 s have passed.
        waves.enemiesPerWaveCounts = new[] { -1, 1 };
        waves.enemiesPerWave = 2;
        waves.villagerHuntersPerWaveCounts = null;
        waves.villagerHuntersPerWave = 1;
        waves.waveStartDelays = new[] { -3f, 2f };

        // The first wave is refused while villagers are still available. StartNextWave then starts
        // wave 1, and the StartWave straight after it is refused, so the wave number stays 1.
        waves.TryStartFirstWaveIfNoAvailableVillagers();
        Assert.Equal(WaveSystem.WavePhase.Idle, waves.Phase);
        waves.StartNextWave();
        waves.StartWave();
        Assert.Equal((1, 1), (waves.CurrentWave, waves.WaveEnemyCount));
        Play.KillWave();
        waves.EndPreparation();
        Assert.Equal((2, 2), (waves.CurrentWave, waves.WaveEnemyCount));
        Play.Run(1.9f);
        Assert.Equal((WaveSystem.WavePhase.Wave, 0), (waves.Phase, Enemy.All.Count));
        Play.Run(1f);
        Assert.Equal(2, Enemy.All.Count);
        Play.KillWave();
        waves.EndPreparation();
        Assert.Equal((3, 3), (waves.CurrentWave, waves.WaveEnemyCount));
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void WaveRules_PreparationWithoutTimerOrAutoStartWaitsForEndPreparation(bool useTimer, bool autoNext)
    {
        Play.Start();
        WaveSystem waves = WaveSystem.Current;
        // Turning off either the timer or the auto-start keeps preparation open: after 20 s it is
        // still wave 1, with no timer and 0 s remaining, and EndPreparation then moves on to wave
        // 2.
        waves.usePreparationTimer = useTimer;
        waves.startNextWaveWhenTimerEnds = autoNext;
        waves.StartWave();
        Play.KillWave();
        Play.Run(20f);
        Assert.Equal((WaveSystem.WavePhase.Preparation, 1, false), (waves.Phase, waves.CurrentWave, waves.PreparationHasTimer));
        Assert.Equal(0f, waves.PreparationTimeRemaining);
        waves.EndPreparation();
        Assert.Equal(2, waves.CurrentWave);
    }
}
