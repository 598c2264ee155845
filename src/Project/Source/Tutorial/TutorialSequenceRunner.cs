/*
 * Queues steps and enters them one at a time, subscribing to each step's Completed event. When
 * that event fires, the step is exited and the next one entered, and an empty queue raises
 * AllStepsCompleted. Stop clears the queue and exits the current step without raising the event.
 */
using System;
using System.Collections.Generic;

namespace Project.Source.Tutorial
{
    /// <summary>
    /// Runs an ordered list of tutorial steps one after another.
    ///
    /// Knows nothing about the UI, the levels or the tutorial content — it only
    /// advances between steps.
    /// </summary>
    public sealed class TutorialSequenceRunner
    {
        public event Action AllStepsCompleted;

        readonly Queue<ITutorialStep> _pending;
        TutorialStepContext _context;
        ITutorialStep _current;

        public TutorialSequenceRunner(IEnumerable<ITutorialStep> steps)
        {
            // The steps are read into the queue here, so later changes to the source list don't
            // affect this run.
            _pending = new Queue<ITutorialStep>(steps);
        }

        public void Begin(TutorialStepContext context)
        {
            _context = context;
            AdvanceNext();
        }

        public void Stop()
        {
            _pending.Clear();

            if (_current == null)
            {
                return;
            }

            ITutorialStep current = _current;
            // Cleared and unsubscribed before Exit, so a Completed event raised during Exit can't
            // advance the sequence.
            _current = null;
            current.Completed -= HandleStepCompleted;
            current.Exit();
        }

        void AdvanceNext()
        {
            if (_pending.Count == 0)
            {
                _current = null;
                // Begin with no steps reaches this at once.
                AllStepsCompleted?.Invoke();
                return;
            }

            _current = _pending.Dequeue();
            _current.Completed += HandleStepCompleted;
            _current.Enter(_context);
        }

        void HandleStepCompleted()
        {
            ITutorialStep completed = _current;
            if (completed == null)
            {
                return;
            }

            completed.Completed -= HandleStepCompleted;
            completed.Exit();
            AdvanceNext();
        }
    }
}
