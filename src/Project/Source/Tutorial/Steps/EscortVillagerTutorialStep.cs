/*
 * Teaches escorting: the player selects a golem and right-clicks a villager, and the step
 * completes a few seconds after a villager starts following. Villager colliders stay locked
 * through TutorialColliderRegistry until a golem is selected. The stages chain through one-shot
 * subscriptions to Selection.Changed, GolemBehaviour.EscortStarted and
 * VillagerBehaviour.FollowStarted. Starting a ritual or a breeding house request ends the lesson
 * early. OnExit detaches every handler and unlocks villagers whatever stage was reached.
 */
using Cysharp.Threading.Tasks;
using Project.Source.PointClick;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;

namespace Project.Source.Tutorial.Steps
{
    public sealed class EscortVillagerTutorialStep : TutorialStepBase
    {
        private const string SelectGolemMessage =
            "Кликните левой кнопкой мыши по голему, чтобы выбрать его";
        private const string EscortVillagerMessage =
            "Кликните правой кнопкой мыши по жителю, чтобы отправить голема к нему";
        private const string ApproachingMessage =
            "Голем идёт к жителю...";
        private const string MultiEscortTipMessage =
            "Голем может вести сразу несколько жителей — попробуйте отправить его ещё за одним!";
        private const float TipDurationSeconds = 6f;

        private System.Action<SelectableUnit> _selectionHandler;

        protected override void OnEnter()
        {
            // Locked first, then unlocked in OnSelectionChanged once a golem is picked, and again
            // in OnExit if the step ends before that.
            TutorialColliderRegistry.Lock(TutorialColliderGroup.Villagers);

            GolemBehaviour.RitualStarted += OnRitualStartedEarly;
            // Either of these actions means the player has already moved past escorting, so each
            // early handler removes both subscriptions and completes the step.
            GolemBehaviour.BreedingHouseStarted += OnBreedingHouseStartedEarly;

            Context.ShowHint(SelectGolemMessage);

            _selectionHandler = OnSelectionChanged;
            if (PointClickServices.Instance != null)
            {
                PointClickServices.Instance.Selection.Changed += _selectionHandler;
            }
        }

        private void OnRitualStartedEarly()
        {
            GolemBehaviour.RitualStarted -= OnRitualStartedEarly;
            GolemBehaviour.BreedingHouseStarted -= OnBreedingHouseStartedEarly;
            Complete();
        }

        private void OnBreedingHouseStartedEarly()
        {
            GolemBehaviour.RitualStarted -= OnRitualStartedEarly;
            GolemBehaviour.BreedingHouseStarted -= OnBreedingHouseStartedEarly;
            Complete();
        }

        private void OnSelectionChanged(SelectableUnit unit)
        {
            // A non-golem selection or a cleared selection leaves villagers locked and the hint
            // unchanged.
            if (unit == null || unit.GetComponent<GolemBehaviour>() == null)
                return;

            UnsubscribeSelection();
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
            Context.ShowHint(EscortVillagerMessage);
            // Escort listening begins only after a golem is selected, so an escort started before
            // this point does not advance the step.
            GolemBehaviour.EscortStarted += OnEscortStarted;
        }

        private void OnEscortStarted()
        {
            GolemBehaviour.EscortStarted -= OnEscortStarted;
            Context.ShowHint(ApproachingMessage);
            // FollowStarted passes the villager, but a follow by any villager completes the
            // lesson.
            VillagerBehaviour.FollowStarted += OnFollowStarted;
        }

        private void OnFollowStarted(VillagerBehaviour villager)
        {
            VillagerBehaviour.FollowStarted -= OnFollowStarted;
            Context.ShowHint(MultiEscortTipMessage, TutorialAnchor.TopLeft, TipDurationSeconds);
            // Completion waits the 6-second tip duration, measured in scaled time.
            CompleteAfterTipAsync(Token).Forget();
        }

        private async UniTaskVoid CompleteAfterTipAsync(System.Threading.CancellationToken token)
        {
            try
            {
                await UniTask.Delay(
                    System.TimeSpan.FromSeconds(TipDurationSeconds),
                    ignoreTimeScale: false,
                    cancellationToken: token);

                Complete();
            }
            catch (System.OperationCanceledException)
            {
                // Шаг деактивирован извне — отписка и скрытие выполнены в OnExit().
            }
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
            GolemBehaviour.RitualStarted -= OnRitualStartedEarly;
            GolemBehaviour.BreedingHouseStarted -= OnBreedingHouseStartedEarly;
            GolemBehaviour.EscortStarted -= OnEscortStarted;
            VillagerBehaviour.FollowStarted -= OnFollowStarted;
            // Unlocks unconditionally, which covers a step that ends while villagers are still
            // locked.
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
            Context.HideHint();
        }
    }
}
