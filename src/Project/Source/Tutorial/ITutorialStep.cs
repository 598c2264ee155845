/*
 * Tutorial step that is entered with a context, is exited, and raises Completed.
 */
using System;

namespace Project.Source.Tutorial {
    public interface ITutorialStep {
        event Action Completed;

        void Enter(TutorialStepContext context);

        void Exit();
    }
}
