// Starts play through the engine stand-in and drives it with clicks and frames, as a player would.
using System;
using System.IO;
using System.Linq;
using Project.Source.Persistence;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    /// <summary>A fresh save holding the given keys, then play; intro and tutorial are skipped by default.</summary>
    public static void Start(bool introSeen = true, bool tutorialDone = true)
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), $"golem-{Guid.NewGuid():N}.json"));
        PlayerPrefs.DeleteAll();
        if (introSeen) PlayerPrefsStorage.SetBool(PlayerSaveKey.IntroSlideshowSeen, true);
        if (tutorialDone) PlayerPrefsStorage.SetBool(PlayerSaveKey.TutorialCompleted, true);
        Restart();
        if (introSeen) Run(0.6f); // the fade-in that releases the game
    }

    /// <summary>Starts play again on the same save, as a later start of the program.</summary>
    public static void Restart()
    {
        Simulation.Start(Path.Combine(AppContext.BaseDirectory, "Scene.json"));
        Simulation.Step();
    }

    public static void Run(float seconds) => Simulation.Run(seconds);

    public static void Click(int button, Vector3 worldPoint)
    {
        Simulation.SetMousePosition(Camera.main.WorldToScreenPoint(worldPoint));
        Simulation.PressMouseButton(button);
        Simulation.Step();
    }

    /// <summary>Clicks the middle of the object's box collider where it stands now.</summary>
    public static void Click(int button, Component on) =>
        Click(button, on.transform.TransformPoint(on.GetComponent<BoxCollider>().center));

    public static T[] All<T>() => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    public static GolemBehaviour Golem => All<GolemBehaviour>().Single();
    public static VillagerBehaviour[] Villagers => All<VillagerBehaviour>();
    public static HealthComponent Health(Component c) => c.GetComponent<HealthComponent>();
    public static GameObject Scene(string name) => All<Transform>().First(t => t.parent == null && t.name == name).gameObject;

    /// <summary>Selects the golem and sends it to escort the villager, then waits until it follows.</summary>
    public static void Escort(VillagerBehaviour villager)
    {
        Click(0, Golem);
        Click(1, villager);
        for (int i = 0; i < 500 && !villager.IsFollowingGolem; i++)
            Simulation.Step();
        Assert.True(villager.IsFollowingGolem);
    }

    /// <summary>Kills the wave's monsters once all are out (or 10 s have passed), until the wave ends.</summary>
    public static void KillWave()
    {
        WaveSystem waves = WaveSystem.Current;
        for (int i = 0; i < 1500 && waves.Phase == WaveSystem.WavePhase.Wave; i++)
        {
            if (Enemy.All.Count >= waves.WaveEnemyCount || i > 500)
                foreach (Enemy enemy in Enemy.All.ToArray())
                    Health(enemy).Die();
            Simulation.Step();
        }
    }

    /// <summary>Plays every remaining wave to its end, skipping the preparation countdowns.</summary>
    public static void ClearAllWaves()
    {
        WaveSystem waves = WaveSystem.Current;
        waves.StartWave();
        for (int i = 0; i < 10 && waves.Phase != WaveSystem.WavePhase.Completed; i++)
        {
            KillWave();
            waves.EndPreparation();
        }
    }

    /// <summary>What the console shows while the action runs.</summary>
    public static string Log(Action action)
    {
        TextWriter old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }
}
