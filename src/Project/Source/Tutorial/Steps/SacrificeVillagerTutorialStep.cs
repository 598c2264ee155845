/*
 * Teaches sacrificing a villager at the totem. The player needs a golem with a follower, then
 * selects the golem and right-clicks the totem, and the step ends when a wave starts after the
 * ritual. Breeding houses stay locked for the whole step, and the totem is unlocked as soon as
 * sacrifice instructions begin. OnEnter routes by global state: a wave past zero completes at
 * once, a requested ritual jumps to waiting for the wave, no follower adds an escort stage first,
 * otherwise instructions start directly. The _waitingForFollower flag chooses the hint
 * OnSelectionChanged shows and whether OnExit unlocks villagers.
 */
using Project.Source.PointClick;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;

namespace Project.Source.Tutorial.Steps
{
    public sealed class SacrificeVillagerTutorialStep : TutorialStepBase
    {
        private const string SelectGolemMessage =
            "Выберите голема левой кнопкой мыши";
        private const string EscortVillagerMessage =
            "Сначала отправьте голема к жителю — кликните правой кнопкой по жителю";
        private const string ClickTotemMessage =
            "Кликните правой кнопкой мыши по тотему, чтобы принести жителя в жертву";
        private const string RitualInProgressMessage =
            "Идёт ритуал жертвоприношения...";

        private System.Action<SelectableUnit> _selectionHandler;
        /// <summary>
        /// True only from BeginWaitingForFollower until the first FollowStarted event; while it is
        /// true, villagers stay locked until a golem is selected.
        /// </summary>
        private bool _waitingForFollower;

        private void UnlockSacrificeTotem()
        {
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.SacrificeTotem);
        }

        private void LockBreedingHouses()
        {
            TutorialColliderRegistry.Lock(TutorialColliderGroup.BreedingHouses);
        }

        private void UnlockBreedingHouses()
        {
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.BreedingHouses);
        }

        protected override void OnEnter()
        {
            LockBreedingHouses();

            // Past wave zero, for example CurrentWave 1, the step unlocks the totem and completes
            // immediately.
            if (WaveSystem.Current != null && WaveSystem.Current.CurrentWave > 0)
            {
                UnlockSacrificeTotem();
                Complete();
                return;
            }

            if (GolemBehaviour.RitualHasBeenRequested)
            {
                UnlockSacrificeTotem();
                HandleRitualInProgress();
                return;
            }

            // Subscribed before either branch below, so a ritual started during the escort stage
            // also moves straight to waiting for the wave.
            GolemBehaviour.RitualStarted += OnRitualStarted;

            if (!AnyGolemHasFollower())
            {
                BeginWaitingForFollower();
                return;
            }

            BeginSacrificeInstructions();
        }

        private void BeginWaitingForFollower()
        {
            _waitingForFollower = true;

            // Villagers are locked until a golem is selected; if one is already selected they are
            // unlocked just below.
            TutorialColliderRegistry.Lock(TutorialColliderGroup.Villagers);
            GolemBehaviour.EscortStarted += OnEscortStartedForSacrifice;
            // Both events are watched, but only FollowStarted advances the step; the EscortStarted
            // handler only removes itself.
            VillagerBehaviour.FollowStarted += OnFollowStartedForSacrifice;

            var selected = PointClickServices.Instance?.Selection.Selected;
            if (selected != null && selected.GetComponent<GolemBehaviour>() != null)
            {
                TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
                Context.ShowHint(EscortVillagerMessage);
                return;
            }

            Context.ShowHint(SelectGolemMessage);

            // Reached only when no golem is selected; because the flag is true, the handler will
            // show the escort hint instead of the totem hint.
            _selectionHandler = OnSelectionChanged;
            if (PointClickServices.Instance != null)
            {
                PointClickServices.Instance.Selection.Changed += _selectionHandler;
            }
        }

        private void OnEscortStartedForSacrifice()
        {
            GolemBehaviour.EscortStarted -= OnEscortStartedForSacrifice;
        }

        private void OnFollowStartedForSacrifice(VillagerBehaviour villager)
        {
            VillagerBehaviour.FollowStarted -= OnFollowStartedForSacrifice;
            GolemBehaviour.EscortStarted -= OnEscortStartedForSacrifice;

            _waitingForFollower = false;
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
            // May run while a selection handler from BeginWaitingForFollower is still attached;
            // BeginSacrificeInstructions removes it before subscribing again, and the flag being
            // false makes the handler show the totem hint.
            BeginSacrificeInstructions();
        }

        private void BeginSacrificeInstructions()
        {
            // Unlocked before any hint, so the totem accepts the right-click whichever branch
            // follows.
            UnlockSacrificeTotem();

            var selected = PointClickServices.Instance?.Selection.Selected;
            if (selected != null && selected.GetComponent<GolemBehaviour>() != null)
            {
                Context.ShowHint(ClickTotemMessage);
                return;
            }

            Context.ShowHint(SelectGolemMessage);

            // Drops any handler still attached from the follower stage, so the step never holds
            // two Selection.Changed subscriptions.
            UnsubscribeSelection();
            _selectionHandler = OnSelectionChanged;
            if (PointClickServices.Instance != null)
            {
                PointClickServices.Instance.Selection.Changed += _selectionHandler;
            }
        }

        private static bool AnyGolemHasFollower()
        {
            // Scans every loaded GolemBehaviour, skipping null entries, and returns true at the
            // first one with HasFollower.
            GolemBehaviour[] golems = Object.FindObjectsByType<GolemBehaviour>(FindObjectsSortMode.None);
            for (int i = 0; i < golems.Length; i++)
            {
                if (golems[i] != null && golems[i].HasFollower)
                    return true;
            }

            return false;
        }

        private void OnSelectionChanged(SelectableUnit unit)
        {
            if (unit == null || unit.GetComponent<GolemBehaviour>() == null)
                return;

            // While still waiting for a follower, the golem must first escort someone, so
            // villagers are unlocked and the escort hint is shown; otherwise the totem hint
            // follows.
            if (_waitingForFollower)
            {
                UnsubscribeSelection();
                TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
                Context.ShowHint(EscortVillagerMessage);
                return;
            }

            UnsubscribeSelection();
            Context.ShowHint(ClickTotemMessage);
        }

        private void OnRitualStarted()
        {
            // A started ritual replaces any pending selection hint.
            UnsubscribeSelection();
            GolemBehaviour.RitualStarted -= OnRitualStarted;
            HandleRitualInProgress();
        }

        private void HandleRitualInProgress()
        {
            Context.ShowHint(RitualInProgressMessage);

            if (WaveSystem.Current != null)
            {
                // With no WaveSystem nothing subscribes here, and the step stays on the ritual
                // hint with no wave-based completion.
                WaveSystem.Current.WaveStarted += OnWaveStarted;
            }
        }

        /// <summary>
        /// waveNumber is not checked; the first WaveStarted after the ritual completes the step.
        /// </summary>
        private void OnWaveStarted(int waveNumber)
        {
            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveStarted -= OnWaveStarted;
            }

            Complete();
        }

        private void UnsubscribeSelection()
        {
            if (_selectionHandler != null && PointClickServices.Instance != null)
            {
                PointClickServices.Instance.Selection.Changed -= _selectionHandler;
            }

            _selectionHandler = null;
        }

        protected override void OnExit()
        {
            UnsubscribeSelection();
            GolemBehaviour.RitualStarted -= OnRitualStarted;
            GolemBehaviour.EscortStarted -= OnEscortStartedForSacrifice;
            VillagerBehaviour.FollowStarted -= OnFollowStartedForSacrifice;

            // Villagers are locked only while waiting for a follower, so they are unlocked here
            // only in that case.
            if (_waitingForFollower)
            {
                TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
            }

            UnlockBreedingHouses();
            // Both groups are unlocked on every exit, whichever stage the step ended in.
            UnlockSacrificeTotem();

            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveStarted -= OnWaveStarted;
            }

            Context.HideHint();
        }
    }
}
