/*
 * Guides the player through sending a golem with its villagers into a breeding house, as a chain
 * of stages driven by static game events. OnEnter reads global flags to pick the starting stage:
 * skip outright, show only the closing tip, wait for check-in, or begin with selection hints. Each
 * stage subscribes to the event that leads to the next one and unsubscribes once that event fires.
 * OnExit removes every handler, so a step left at any stage keeps no subscriptions. The lesson
 * ends after the population tip's delay, or at once if a ritual starts.
 */
using Cysharp.Threading.Tasks;
using Project.Source.PointClick;
using Project.Source.PointClick.Targets;
using Project.Source.UnitsBehaviour.Golem;
using UnityEngine;

namespace Project.Source.Tutorial.Steps
{
    public sealed class BreedingHouseTutorialStep : TutorialStepBase
    {
        private const string SelectGolemMessage =
            "Выберите голема левой кнопкой мыши";
        private const string ClickHouseMessage =
            "Отправьте голема с жителями в дом — кликните правой кнопкой по дому";
        private const string ApproachingMessage =
            "Голем ведёт жителей к дому...";
        private const string PopulationTipMessage =
            "Жители заселились! Во время подготовки к следующей волне в доме появятся новые жители — над домом видно, сколько мест занято (0/2, 1/2, 2/2).";
        private const float TipDurationSeconds = 7f;

        /// <summary>
        /// Kept in a field so the same delegate instance can later be removed from
        /// Selection.Changed; null means no selection subscription is active.
        /// </summary>
        private System.Action<SelectableUnit> _selectionHandler;

        protected override void OnEnter()
        {
            if (ShouldSkipLesson())
            {
                Complete();
                return;
            }

            // Villagers already checked in means the goal was met before the step began, so only
            // the closing tip is shown.
            if (BreedingHouseTarget.AnyVillagerCheckedIn)
            {
                ShowPopulationTipAndComplete();
                return;
            }

            // Subscribed before the in-progress branch so that a ritual starting at any later
            // stage still ends the step early.
            GolemBehaviour.RitualStarted += OnRitualStartedEarly;

            if (GolemBehaviour.BreedingHouseHasBeenRequested)
            {
                HandleBreedingInProgress();
                return;
            }

            GolemBehaviour.BreedingHouseStarted += OnBreedingHouseStarted;

            // If a golem is already selected, the selection hint is skipped and no selection
            // handler is attached.
            var selected = PointClickServices.Instance?.Selection.Selected;
            if (selected != null && selected.GetComponent<GolemBehaviour>() != null)
            {
                Context.ShowHint(ClickHouseMessage);
                return;
            }

            Context.ShowHint(SelectGolemMessage);

            // Ждём, пока игрок выберет голема — тогда подсказка сменится на
            // «кликните по дому».
            _selectionHandler = OnSelectionChanged;
            if (PointClickServices.Instance != null)
            {
                PointClickServices.Instance.Selection.Changed += _selectionHandler;
            }
        }

        private static bool ShouldSkipLesson()
        {
            if (GolemBehaviour.RitualHasBeenRequested)
                return true;

            // Skips once the wave counter is past zero, for example CurrentWave 1; with no
            // WaveSystem present the lesson still runs.
            return WaveSystem.Current != null && WaveSystem.Current.CurrentWave > 0;
        }

        private void OnSelectionChanged(SelectableUnit unit)
        {
            // Selecting a non-golem unit or clearing the selection (null) keeps the step waiting
            // with the current hint.
            if (unit == null || unit.GetComponent<GolemBehaviour>() == null)
                return;

            UnsubscribeSelection();
            Context.ShowHint(ClickHouseMessage);
        }

        private void OnBreedingHouseStarted()
        {
            UnsubscribeSelection();
            // Once the house has been requested the selection hint no longer applies, so both
            // earlier listeners are dropped before moving on.
            GolemBehaviour.BreedingHouseStarted -= OnBreedingHouseStarted;
            HandleBreedingInProgress();
        }

        private void HandleBreedingInProgress()
        {
            Context.ShowHint(ApproachingMessage);
            BreedingHouseTarget.VillagersCheckedIn += OnVillagersCheckedIn;
        }

        private void OnVillagersCheckedIn(int count)
        {
            // The check-in count is ignored; the first check-in event of any size completes the
            // lesson.
            BreedingHouseTarget.VillagersCheckedIn -= OnVillagersCheckedIn;
            ShowPopulationTipAndComplete();
        }

        private void ShowPopulationTipAndComplete()
        {
            Context.ShowHint(PopulationTipMessage, TutorialAnchor.TopLeft, TipDurationSeconds);
            // Complete is deferred for the same 7 seconds the tip is shown, bound to the step's
            // cancellation token.
            CompleteAfterTipAsync(Token).Forget();
        }

        private void OnRitualStartedEarly()
        {
            GolemBehaviour.RitualStarted -= OnRitualStartedEarly;
            Complete();
        }

        private async UniTaskVoid CompleteAfterTipAsync(System.Threading.CancellationToken token)
        {
            try
            {
                // Because ignoreTimeScale is false, the delay runs in scaled game time, so a zero
                // time scale stops the countdown.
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

            // Cleared unconditionally so a second call is harmless, even if the service instance
            // is gone by then.
            _selectionHandler = null;
        }

        protected override void OnExit()
        {
            UnsubscribeSelection();
            // Removing a handler that was never added does nothing on a C# event, so OnExit can
            // unsubscribe everything whatever stage was reached.
            GolemBehaviour.RitualStarted -= OnRitualStartedEarly;
            GolemBehaviour.BreedingHouseStarted -= OnBreedingHouseStarted;
            BreedingHouseTarget.VillagersCheckedIn -= OnVillagersCheckedIn;
            Context.HideHint();
        }
    }
}
