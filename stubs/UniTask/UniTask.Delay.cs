// Stand-in for Cysharp UniTask (not the real library), written from its callers in src/:
// Delay and Yield, resumed by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Where in the frame a wait resumes; the stand-in has only the Update phase.</summary>
    public enum PlayerLoopTiming
    {
        Update,
    }

    public readonly partial struct UniTask
    {
        private sealed class PendingWait : Completion
        {
            public float Duration;
            public float Elapsed;
            public bool IgnoreTimeScale;
            public int Frame;
            public CancellationToken Token;
        }

        private static List<PendingWait> s_Pending = new List<PendingWait>();

        static UniTask()
        {
            Simulation.Updating += OnUpdating;
            // Waits of the previous run belong to objects that no longer exist.
            Simulation.Resetting += () => s_Pending = new List<PendingWait>();
        }

        /// <summary>Completes once the given game time (scaled unless ignoreTimeScale) has passed.</summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
        {
            return Wait((float)delayTimeSpan.TotalSeconds, ignoreTimeScale, cancellationToken);
        }

        /// <summary>Completes on the next frame.</summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            return Wait(0f, false, cancellationToken);
        }

        private static UniTask Wait(float duration, bool ignoreTimeScale, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var wait = new PendingWait
            {
                Duration = duration,
                IgnoreTimeScale = ignoreTimeScale,
                Frame = Time.frameCount,
                Token = token,
            };
            s_Pending.Add(wait);
            return new UniTask(wait);
        }

        private static void OnUpdating()
        {
            // A resumed method that waits again adds to the new list, so it waits for the next
            // frame instead of being advanced twice in this one.
            List<PendingWait> pending = s_Pending;
            s_Pending = new List<PendingWait>();
            foreach (PendingWait wait in pending)
            {
                // The token is polled, not registered, so a cancelled wait resumes on the frame loop.
                if (wait.Token.IsCancellationRequested)
                {
                    wait.Complete(new OperationCanceledException(wait.Token));
                    continue;
                }

                // As in UniTask, the frame a wait begins in does not count toward it.
                if (wait.Frame == Time.frameCount)
                {
                    s_Pending.Add(wait);
                    continue;
                }

                wait.Elapsed += wait.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (wait.Elapsed >= wait.Duration)
                {
                    wait.Complete();
                }
                else
                {
                    s_Pending.Add(wait);
                }
            }
        }
    }
}
