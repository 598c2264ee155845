/*
 * Runs during a monster wave: it shows three hints in sequence, keeps villager colliders locked,
 * and completes when the wave ends. If a WaveSystem exists but is not in its Wave phase, the step
 * completes immediately.
 */
using Cysharp.Threading.Tasks;

namespace Project.Source.Tutorial.Steps
{
    public sealed class WaveDefenseTutorialStep : TutorialStepBase
    {
        private const string AttackMessage =
            "На деревню нападают монстры — обороняйтесь!";
        private const string TargetingMessage =
            "Можно указывать голему цель, кликая по монстрам.";
        private const string NoSacrificeMessage =
            "Пока идёт волна, сжигать жителей нельзя.";
        private const float MessageDisplaySeconds = 5.5f;

        protected override void OnEnter()
        {
            // With no WaveSystem the step does not skip; it locks villagers and plays the hints,
            // but has no WaveEnded event to complete on.
            if (WaveSystem.Current != null && WaveSystem.Current.Phase != WaveSystem.WavePhase.Wave)
            {
                Complete();
                return;
            }

            TutorialColliderRegistry.Lock(TutorialColliderGroup.Villagers);

            // The hint sequence runs alongside the WaveEnded subscription, so a wave that ends
            // early does not wait for the hints.
            PlayMessageSequenceAsync(Token).Forget();

            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveEnded += OnWaveEnded;
            }
        }

        private async UniTaskVoid PlayMessageSequenceAsync(System.Threading.CancellationToken token)
        {
            try
            {
                // The first two hints each last 5.5 seconds, matched by the waits, so hints switch
                // at 5.5 s and 11 s of scaled time; the third hint is given no duration.
                Context.ShowHint(AttackMessage, duration: MessageDisplaySeconds);
                await UniTask.Delay(
                    System.TimeSpan.FromSeconds(MessageDisplaySeconds),
                    ignoreTimeScale: false,
                    cancellationToken: token);

                Context.ShowHint(TargetingMessage, duration: MessageDisplaySeconds);
                await UniTask.Delay(
                    System.TimeSpan.FromSeconds(MessageDisplaySeconds),
                    ignoreTimeScale: false,
                    cancellationToken: token);

                Context.ShowHint(NoSacrificeMessage);
            }
            catch (System.OperationCanceledException)
            {
                // Шаг деактивирован извне — OnExit отпишется и скроет подсказку.
            }
        }

        private void OnWaveEnded()
        {
            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveEnded -= OnWaveEnded;
            }

            Complete();
        }

        protected override void OnExit()
        {
            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveEnded -= OnWaveEnded;
            }

            // Unlocked whether the step ended with the wave or was left early.
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.Villagers);
            Context.HideHint();
        }
    }
}
