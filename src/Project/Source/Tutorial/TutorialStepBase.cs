using System;
using System.Threading;

namespace Project.Source.Tutorial
{
    /// <summary>
    /// Base for every tutorial step.
    ///
    /// Owns the lifecycle each concrete step must honour: entering creates a fresh cancellation
    /// source, exiting cancels any still-pending wait and clears the context. Concrete steps only
    /// implement OnEnter (start waiting for progress) and call Complete() when the player has done
    /// what the step asked for.
    /// </summary>
    public abstract class TutorialStepBase : ITutorialStep
    {
        public event Action Completed;

        protected TutorialStepContext Context { get; private set; }
        /// <summary>
        /// Returns None before Enter and after Exit, so a wait started outside the step's lifetime
        /// is never cancelled by Exit.
        /// </summary>
        protected CancellationToken Token => _cts != null ? _cts.Token : CancellationToken.None;

        CancellationTokenSource _cts;
        bool _completed;

        public void Enter(TutorialStepContext context)
        {
            Context = context;
            // Reset on every Enter so a step object can run again after an earlier completion.
            _completed = false;
            _cts = new CancellationTokenSource();
            OnEnter();
        }

        public void Exit()
        {
            // Cancelled before OnExit, so pending waits end before the step cleans up.
            CancelPending();
            OnExit();
            Context = null;
        }

        protected abstract void OnEnter();

        protected virtual void OnExit()
        {
        }

        protected void Complete()
        {
            // A step completes once per Enter; later calls are ignored.
            if (_completed)
            {
                return;
            }

            _completed = true;
            Completed?.Invoke();
        }

        void CancelPending()
        {
            if (_cts == null)
            {
                return;
            }

            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }
    }
}
