/*
 * Drives the tutorial through the Play test harness, starting a scene with the tutorial unfinished
 * and then checking the overlay's hint text and which colliders are switched off after each player
 * action or stretch of simulated time. The first test walks all four steps into the first wave,
 * then checks that completion is saved and survives a restart. The second stops the sequence early
 * and checks the top-anchored panel. The third calls TutorialColliderRegistry directly to cover
 * repeated locks, colliders registered while locked, unregistered colliders and destroyed
 * colliders.
 */
using System.Linq;
using Project.Source.Persistence;
using Project.Source.Tutorial;
using Project.Source.UnitsBehaviour.Villager;
using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// Reads the text of the only overlay in the scene, and the true argument also finds a label on
    /// an inactive child; Single throws if there are zero overlays or more than one.
    /// </summary>
    static string Hint() => Play.All<TutorialOverlayView>().Single().GetComponentInChildren<TMP_Text>(true).text;
    static Collider Box(string name) => Play.Scene(name).GetComponent<Collider>();
    /// <summary>
    /// Returns the first villager still in the Wandering state; First throws if there is none.
    /// </summary>
    static VillagerBehaviour Wanderer() => Play.Villagers.First(v => v.CurrentState == VillagerStateId.Wandering);

    [Fact]
    public void Tutorial_FourStepsAdvanceWithThePlayer_CollidersLockAndUnlock_CompletionIsSaved()
    {
        Play.Start(tutorialDone: false);
        Collider barn = Box("Barn"), totem = Box("SacrificeTotem"), house = Box("BreedingHouse");
        Assert.Equal("Кликните левой кнопкой мыши по голему, чтобы выбрать его", Hint());
        // At the first step the barn, the totem and every villager collider are disabled.
        Assert.False(barn.enabled || totem.enabled || Play.Villagers.Any(v => v.GetComponent<Collider>().enabled));

        // Button 0 is a left click and button 1 a right click, matching the hints.
        Play.Click(0, Play.Golem);
        Assert.StartsWith("Кликните правой кнопкой мыши по жителю", Hint());
        Play.Escort(Wanderer());
        Assert.StartsWith("Голем может вести сразу несколько жителей", Hint());

        // No input is given here; waiting 6.1 s is enough for the tutorial to move on to the house
        // step by itself.
        Play.Run(6.1f);
        Assert.StartsWith("Отправьте голема с жителями в дом", Hint());
        Play.Click(1, house);
        Play.Run(6f);
        Assert.StartsWith("Жители заселились!", Hint());

        // After 7.1 s more the sacrifice step begins with house and totem locked, and the totem is
        // unlocked only once another villager has been escorted.
        Play.Run(7.1f);
        Assert.StartsWith("Сначала отправьте голема к жителю", Hint());
        Assert.False(house.enabled || totem.enabled);
        Play.Escort(Wanderer());
        Assert.StartsWith("Кликните правой кнопкой мыши по тотему", Hint());
        Assert.True(totem.enabled);

        Play.Click(1, totem);
        // Steps frame by frame until the wave begins, capped at 500 steps so a stuck tutorial
        // fails the next assertion instead of looping forever.
        for (int i = 0; i < 500 && WaveSystem.Current.Phase != WaveSystem.WavePhase.Wave; i++)
            Simulation.Step();
        Assert.Equal("На деревню нападают монстры — обороняйтесь!", Hint());
        Assert.DoesNotContain(Play.Villagers, v => v.GetComponent<Collider>().enabled);
        // Completion is not saved when the wave starts; it is saved only after the wave is killed.
        Assert.False(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted));

        Play.KillWave();
        Play.Run(0.5f);
        Assert.True(PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted));
        Assert.False(TutorialServices.Instance.IsVisible);
        Assert.True(barn.enabled && totem.enabled && house.enabled && Play.Villagers.All(v => v.GetComponent<Collider>().enabled));

        // The restart reads the saved completion flag, so the tutorial stays hidden and the
        // colliders stay enabled.
        Play.Restart();
        Play.Run(1f);
        Assert.False(TutorialServices.Instance.IsVisible);
        Assert.True(Box("Barn").enabled && Box("SacrificeTotem").enabled);
    }

    [Fact]
    public void Tutorial_StoppedEarly_FreesBuildingsAndTotem_TopHintIsCentred()
    {
        Play.Start(tutorialDone: false);
        Assert.False(Box("Barn").enabled || Box("SacrificeTotem").enabled);
        // Stopping the sequence part-way restores the colliders that were locked at start.
        Play.All<TutorialPresenter>().Single().StopSequence();
        Assert.True(Box("Barn").enabled && Box("SacrificeTotem").enabled);

        // A Top anchor sets the panel pivot to (0.5, 1), its top-centre point.
        TutorialServices.Instance.Show("top", TutorialAnchor.Top);
        var panel = Play.All<TutorialOverlayView>().Single().transform.Find("Canvas/Panel").GetComponent<RectTransform>();
        Assert.Equal(new Vector2(0.5f, 1f), panel.pivot);
    }

    [Fact]
    public void ColliderRegistry_LockKeepsFirstStates_LocksLateJoiners_UnlockRestoresAndSkipsGoneColliders()
    {
        Play.Start();
        BoxCollider New(string name) => new GameObject(name).AddComponent<BoxCollider>();
        BoxCollider on = New("On"), off = New("Off"), late = New("Late"), left = New("Left"), gone = New("Gone");
        off.enabled = false;
        var group = TutorialColliderGroup.Buildings;
        // The collider `on` is registered twice and `off` starts disabled, so the test can check
        // that duplicates and prior states survive the lock and unlock.
        TutorialColliderRegistry.Register(group, new Collider[] { on, off, left, gone, on });

        // The second Lock must not overwrite the saved states with the already-disabled values, or
        // the unlock below would leave `on` switched off.
        TutorialColliderRegistry.Lock(group);
        TutorialColliderRegistry.Lock(group);
        Assert.True(TutorialColliderRegistry.IsLocked(group));
        Assert.False(on.enabled || off.enabled || left.enabled);
        // A collider registered while its group is locked is disabled at once.
        TutorialColliderRegistry.Register(group, late);
        Assert.False(late.enabled);
        TutorialColliderRegistry.Unregister(group, left);
        // Destroy takes effect at the end of the frame, which is why a step runs before UnlockAll;
        // the unlock must then skip the destroyed collider.
        Object.Destroy(gone.gameObject);
        Simulation.Step();

        TutorialColliderRegistry.UnlockAll();
        Assert.False(TutorialColliderRegistry.IsLocked(group));
        // UnlockAll also re-enables the scene's Barn. The collider `off` keeps its original
        // disabled state, and `left`, which was unregistered, is not touched.
        Assert.True(on.enabled && late.enabled && Box("Barn").enabled);
        Assert.False(off.enabled || left.enabled);

        // Unlocking a group that is already unlocked changes nothing, so the collider disabled by
        // hand stays disabled.
        on.enabled = false;
        TutorialColliderRegistry.Unlock(group);
        Assert.False(on.enabled);
    }
}
