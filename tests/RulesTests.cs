/*
 * These tests check the game's rule pieces one at a time. They cover state machine transitions
 * through a logging Probe state, HealthComponent's events and limits, and PlayerPrefsStorage's key
 * naming and persistence. They also cover UnitSelectionService's unit and target highlights, each
 * command's CanExecute, and the golem's refusals during a wave. Apart from the state machine test,
 * each starts play with Play.Start, then mostly builds small objects and calls services directly
 * rather than clicking. Ringed and Lit make and read the highlight ring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Project.Source.Persistence;
using Project.Source.PointClick;
using Project.Source.PointClick.Commands;
using Project.Source.PointClick.Targets;
using Project.Source.UnitsBehaviour;
using UnityEngine;
using Xunit;

public class RulesTests
{
    enum S { A, B, C }

    /// <summary>
    /// Logs each Enter, Tick and Exit as name.event so a test can compare the exact call order;
    /// CanLeave sets what CanExit returns.
    /// </summary>
    sealed class Probe : IEntityState
    {
        readonly string _name;
        readonly List<string> _log;
        public bool CanLeave = true;
        public Probe(string name, List<string> log) { _name = name; _log = log; }
        public void Enter() => _log.Add(_name + ".enter");
        public void Tick() => _log.Add(_name + ".tick");
        public void Exit() => _log.Add(_name + ".exit");
        public bool CanExit() => CanLeave;
    }

    [Fact]
    public void StateMachine_RunsDeclaredTransitions_RefusesUndeclaredAndUnleavable_ReentersSameState()
    {
        var log = new List<string>();
        var states = new Dictionary<S, IEntityState> { [S.A] = new Probe("A", log), [S.B] = new Probe("B", log), [S.C] = new Probe("C", log) };
        // Listing (A, B) twice checks that a repeated transition is accepted. The constructor
        // enters the start state at once, as the first log shows.
        var fsm = new EntityStateMachine<S>(S.A, states, new[] { (S.A, S.B), (S.B, S.C), (S.A, S.B) });
        Assert.Equal(new[] { "A.enter" }, log);

        Assert.True(fsm.RequestState(S.B));
        // B to A is not declared, so the request is refused.
        Assert.False(fsm.RequestState(S.A));
        fsm.Tick();
        Assert.Equal(new[] { "A.enter", "A.exit", "B.enter", "B.tick" }, log);

        ((Probe)states[S.B]).CanLeave = false;
        // With CanExit false, both the declared move to C and re-entry to B are refused.
        Assert.False(fsm.RequestState(S.C));
        Assert.False(fsm.RequestState(S.B));
        ((Probe)states[S.B]).CanLeave = true;
        // Requesting the current state re-enters it: B.enter is logged with no B.exit before it.
        Assert.True(fsm.RequestState(S.B));
        Assert.Equal(new[] { "B.tick", "B.enter" }, log.Skip(3));
        Assert.Equal(S.B, fsm.Current);

        // A start state missing from the dictionary throws KeyNotFoundException in the
        // constructor.
        Assert.Throws<KeyNotFoundException>(() => new EntityStateMachine<S>(S.C, new Dictionary<S, IEntityState>(), new (S, S)[0]));
    }

    [Fact]
    public void Health_DamageHealCapMaxRaise_DeathOnceAtZero_NothingAfterDeath()
    {
        Play.Start();
        HealthComponent health = Play.Health(Play.Villagers[0]);
        var changes = new List<(float, float)>();
        int deaths = 0;
        health.OnHealthChanged += (current, max) => changes.Add((current, max));
        health.OnDeath += () => deaths++;

        // Traced from 40 of 40: 20 damage gives 20, heal 5 gives 25, heal 100 caps at 40, 20
        // damage gives 20, and raising max by 30 lifts both current and max, to 50 of 70.
        health.TakeDamage(20f);
        health.Heal(5f);
        health.Heal(100f);
        health.TakeDamage(20f);
        health.IncreaseMaxHealth(30f);
        Assert.Equal(new[] { (20f, 40f), (25f, 40f), (40f, 40f), (20f, 40f), (50f, 70f) }, changes);

        // 50 damage from 50 reaches zero: death fires once and current stays at 0.
        health.TakeDamage(50f);
        Assert.True(health.IsDead);
        Assert.Equal((0f, 1), (health.CurrentHealth, deaths));
        int seen = changes.Count;
        // After death, Die, Heal, TakeDamage and IncreaseMaxHealth change no value and raise no
        // event; max stays 70.
        health.Die();
        health.Heal(10f);
        health.TakeDamage(10f);
        health.IncreaseMaxHealth(10f);
        Assert.Equal((0f, 70f, 1, seen), (health.CurrentHealth, health.MaxHealth, deaths, changes.Count));
    }

    [Fact]
    public void SavedSettings_PrefixedKeys_BoolsAsInts_WrittenAtOnce()
    {
        Play.Start(tutorialDone: false);
        string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
        // An unset key returns the given default, or false when none is given.
        Assert.False(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted));
        Assert.True(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted, true));

        PlayerPrefsStorage.SetBool(PlayerSaveKey.TutorialCompleted, true);
        // Stored under player_save_ plus the key name, as int 1 for true, and written to the
        // PLAYERPREFS_PATH file straight away.
        Assert.Equal(1, PlayerPrefs.GetInt("player_save_TutorialCompleted", -1));
        Assert.Contains("player_save_TutorialCompleted", File.ReadAllText(path));
        // 5 written directly still reads as true, so reading does not require exactly 1.
        PlayerPrefs.SetInt("player_save_TutorialCompleted", 5);
        Assert.True(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted, false));
        PlayerPrefsStorage.SetBool(PlayerSaveKey.TutorialCompleted, false);
        Assert.False(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted, true));

        PlayerPrefsStorage.SetFloat(PlayerSaveKey.MasterVolume, 0.25f);
        // Restart keeps the same prefs file, so the values survive a new start.
        Play.Restart();
        Assert.Equal(0.25f, PlayerPrefsStorage.GetFloat(PlayerSaveKey.MasterVolume));
        Assert.False(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted, true));
    }

    /// <summary>
    /// A bare object with the unit_selection_object child that Lit reads.
    /// </summary>
    static GameObject Ringed(string name)
    {
        var go = new GameObject(name);
        new GameObject("unit_selection_object").transform.SetParent(go.transform);
        return go;
    }

    static bool Lit(Component c) => c.transform.Find("unit_selection_object").gameObject.activeSelf;

    [Fact]
    public void Selection_OneUnitOneTarget_ChangedOnlyOnChange_StaleClearIgnored_EmptyClickClears()
    {
        Play.Start();
        var intents = new IntentDispatcher();
        var selection = new UnitSelectionService(intents);
        var changes = new List<SelectableUnit>();
        selection.Changed += changes.Add;
        SelectableUnit first = Ringed("U1").AddComponent<SelectableUnit>(), second = Ringed("U2").AddComponent<SelectableUnit>();
        ApproachTarget a = Ringed("T1").AddComponent<ApproachTarget>(), b = Ringed("T2").AddComponent<ApproachTarget>();
        UnitHighlightBinding litA = new UnitHighlightBinding(a.transform), litB = new UnitHighlightBinding(b.transform);

        // A command target chosen while no unit is selected stays unlit.
        selection.SelectCommandTarget(a, litA);
        Assert.False(Lit(a));
        // Selecting the same unit twice raises Changed once. Switching units moves the ring to the
        // new one.
        selection.Select(first);
        selection.Select(first);
        selection.Select(second);
        Assert.Equal(new[] { first, second }, changes);
        Assert.False(first.IsSelected || Lit(first));
        Assert.True(second.IsSelected && Lit(second));

        // SelectTarget replaces command target a and unlights it. ClearTargetIf(a) then leaves b
        // lit, because a is no longer the target.
        selection.SelectCommandTarget(a, litA);
        selection.SelectTarget(b, litB);
        Assert.False(Lit(a));
        selection.ClearTargetIf(a);
        Assert.True(Lit(b));

        // Across the primary dispatch and Clear together, Changed gets a single null, and b and
        // the unit end unlit.
        intents.Dispatch(MouseButtonType.Primary, default);
        selection.Clear();
        Assert.Null(selection.Selected);
        Assert.False(Lit(b) || Lit(second));
        Assert.Equal(new[] { first, second, null }, changes);
    }

    [Fact]
    public void Commands_CanExecuteNeedsAHandlerATargetAndForHouseOrTotemAFollowerAndAnActiveHouse()
    {
        Play.Start();
        var golem = Play.Golem.GetComponent<SelectableUnit>();
        // The scout has only SelectableUnit, and every listed command refuses it.
        var scout = new GameObject("Scout").AddComponent<SelectableUnit>();
        var house = Play.Scene("BreedingHouse").GetComponent<BreedingHouseTarget>();
        var totem = Play.Scene("SacrificeTotem").GetComponent<SacrificeTarget>();
        var villager = Play.Villagers[0];
        ICommand toHouse = new MoveToBreedingHouseCommand(house), toTotem = new MoveToRitualPoleCommand(totem);

        Assert.True(new MoveCommand(Vector3.zero).CanExecute(golem));
        Assert.True(new EscortVillagerCommand(villager).CanExecute(golem));
        // Null targets fail, and a sacrifice order fails while the golem has no follower.
        Assert.False(new EscortVillagerCommand(null).CanExecute(golem));
        Assert.False(new ApproachTargetCommand(null).CanExecute(golem));
        Assert.False(new SacrificeTargetCommand(totem).CanExecute(golem));
        Assert.DoesNotContain(new ICommand[] { new MoveCommand(Vector3.zero), new EscortVillagerCommand(villager), toHouse, toTotem },
            command => command.CanExecute(scout));
        // House and totem orders need a follower first.
        Assert.False(toHouse.CanExecute(golem) || toTotem.CanExecute(golem));

        Play.Escort(villager);
        Assert.True(toHouse.CanExecute(golem) && toTotem.CanExecute(golem));
        // Disabling the house component blocks only the house order.
        house.enabled = false;
        Assert.False(toHouse.CanExecute(golem));
        Assert.True(toTotem.CanExecute(golem));
    }

    [Fact]
    public void GolemOrders_VillagerOrdersAreRefusedDuringAWave()
    {
        Play.Start();
        var golem = Play.Golem;
        // StartWave and one step put the game into a wave. Both the escort order and BeginFollow
        // are then refused, and after 3 s the golem is defending.
        WaveSystem.Current.StartWave();
        Simulation.Step();
        golem.EscortVillager(Play.Villagers[0]);
        Play.Villagers[1].BeginFollow(golem);
        Play.Run(3f);
        Assert.True(golem.IsDefending);
        Assert.False(golem.HasFollower || Play.Villagers.Any(v => v.IsFollowingGolem));
    }
}
