/*
 * Registers new tutorial services and spawns the tutorial system. If the spawned object has a
 * TutorialPresenter, it initializes the presenter with those services and hands it the fixed list
 * of steps.
 */
using System.Collections.Generic;
using Project.Source.Core;
using Project.Source.Tutorial;
using Project.Source.Tutorial.Steps;
using UnityEngine;

[StoneBridge]
public sealed class TutorialBridge : IStoneBridge
{
    public void Install()
    {
        var services = new TutorialServices();
        TutorialServices.Register(services);

        var instance = Game.Spawn("TutorialSystem");
        if (instance == null)
            return;

        // If the presenter is missing, the error is logged but the services registered above stay
        // registered.
        var presenter = instance.GetComponent<TutorialPresenter>();
        if (presenter == null)
        {
            Debug.LogError($"[{nameof(TutorialBridge)}] TutorialSystem prefab is missing {nameof(TutorialPresenter)}.");
            return;
        }

        presenter.Initialize(services);
        presenter.PrepareSequence(BuildSteps());
    }

    private static List<ITutorialStep> BuildSteps()
    {
        // A new list is built on each call, and the steps reach PrepareSequence in exactly this
        // order.
        return new List<ITutorialStep>
        {
            new EscortVillagerTutorialStep(),
            new BreedingHouseTutorialStep(),
            new SacrificeVillagerTutorialStep(),
            new WaveDefenseTutorialStep()
        };
    }
}
