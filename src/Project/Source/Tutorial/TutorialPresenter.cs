/*
 * Links the tutorial services to the overlay view and runs the walkthrough. Initialize binds it to
 * the services and PrepareSequence stores steps, and both must run before Start for those steps to
 * be picked up. Start begins them unless the saved completion flag is set, waiting first for the
 * slideshow release if it is still blocking. BeginSequence locks the building and totem collider
 * groups and hands the steps to a runner; stopping unlocks those groups, and finishing saves the
 * completion flag and unlocks all three groups.
 */
using System.Collections;
using System.Collections.Generic;
using Project.Source.Persistence;
using UnityEngine;

namespace Project.Source.Tutorial
{
    public sealed class TutorialPresenter : MonoBehaviour
    {
        [SerializeField] TutorialOverlayView _view;

        TutorialServices _services;
        Coroutine _autoHideRoutine;
        TutorialSequenceRunner _runner;
        IReadOnlyList<ITutorialStep> _pendingSteps;

        public bool IsVisible => _view != null && _view.IsVisible;

        public void Initialize(TutorialServices services)
        {
            _services = services;
            if (_view == null)
            {
                _view = GetComponent<TutorialOverlayView>();
            }
            // Show and Hide use _services without a null check, so Initialize must run before
            // them.
            _services.BindPresenter(this);
        }

        public void PrepareSequence(IReadOnlyList<ITutorialStep> steps)
        {
            _pendingSteps = steps;
        }

        void Start()
        {
            // The slideshow may still be blocking when this scene loads. Wait for its
            // release before starting the tutorial.
            if (Slideshow.SlideshowPresenter.IsBlocking)
            {
                // Subscribes once and returns; HandleSlideshowReleased unsubscribes itself, so
                // only the first release starts the sequence.
                Slideshow.SlideshowPresenter.Released += HandleSlideshowReleased;
                return;
            }

            TryBeginPendingSequence();
        }

        void OnDestroy()
        {
            // Unsubscribing when not subscribed does nothing, and it stops a destroyed presenter
            // from being called on a later release.
            Slideshow.SlideshowPresenter.Released -= HandleSlideshowReleased;
        }

        void HandleSlideshowReleased()
        {
            Slideshow.SlideshowPresenter.Released -= HandleSlideshowReleased;
            TryBeginPendingSequence();
        }

        void TryBeginPendingSequence()
        {
            if (_pendingSteps == null || _pendingSteps.Count == 0)
            {
                return;
            }

            IReadOnlyList<ITutorialStep> steps = _pendingSteps;
            // Pending steps are consumed before the completion check, so a finished tutorial
            // discards them and a repeat call does nothing.
            _pendingSteps = null;

            if (PlayerPrefsStorage.GetBool(PlayerSaveKey.TutorialCompleted, false))
            {
                return;
            }

            BeginSequence(steps);
        }

        public void BeginSequence(IReadOnlyList<ITutorialStep> steps)
        {
            if (steps == null || steps.Count == 0)
            {
                return;
            }

            // Stopping a running sequence first exits its current step, so only one runner is
            // active.
            StopSequence();

            // Block the castle buildings and the totem when the walkthrough starts.
            TutorialColliderRegistry.Lock(TutorialColliderGroup.Buildings);
            TutorialColliderRegistry.Lock(TutorialColliderGroup.SacrificeTotem);

            var context = new TutorialStepContext(_services);
            _runner = new TutorialSequenceRunner(steps);
            _runner.AllStepsCompleted += HandleSequenceCompleted;
            // The runner is stored and subscribed before Begin, because the first step may
            // complete inside Enter and the completion handler must see it.
            _runner.Begin(context);
        }

        public void StopSequence()
        {
            if (_runner == null)
            {
                return;
            }

            _runner.AllStepsCompleted -= HandleSequenceCompleted;
            _runner.Stop();
            _runner = null;

            // A cancelled walkthrough frees the groups it locked, so buildings and the totem stay
            // usable; BeginSequence locks them again when it starts over.
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.Buildings);
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.SacrificeTotem);
        }

        void HandleSequenceCompleted()
        {
            PlayerPrefsStorage.SetBool(PlayerSaveKey.TutorialCompleted, true);

            // Free whatever groups the steps may have left locked.
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.Buildings);
            // Unlock ignores groups that are unknown or already unlocked, so listing extra groups
            // here does no harm.
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.BreedingHouses);
            TutorialColliderRegistry.Unlock(TutorialColliderGroup.SacrificeTotem);

            if (_runner != null)
            {
                _runner.AllStepsCompleted -= HandleSequenceCompleted;
                _runner = null;
            }
        }

        public void Show(TutorialStepData step)
        {
            if (_view == null)
            {
                return;
            }

            if (_autoHideRoutine != null)
            {
                StopCoroutine(_autoHideRoutine);
                _autoHideRoutine = null;
            }

            // NotifyShown is the callback, so the services' Shown event fires when the fade-in
            // ends.
            _view.Show(step.Message, step.Anchor, _services.NotifyShown);

            if (step.AutoHideAfterSeconds > 0f)
            {
                // The timer starts with the show animation, so the delay includes the reveal: 2s
                // with the default 0.62s show leaves the full text up for about 1.38s.
                _autoHideRoutine = StartCoroutine(AutoHideAfterDelay(step.AutoHideAfterSeconds));
            }
        }

        public void Hide(System.Action onComplete)
        {
            if (_autoHideRoutine != null)
            {
                StopCoroutine(_autoHideRoutine);
                _autoHideRoutine = null;
            }

            if (_view == null)
            {
                onComplete?.Invoke();
                return;
            }

            _view.Hide(() =>
            {
                _services.NotifyHidden();
                onComplete?.Invoke();
            });
        }

        IEnumerator AutoHideAfterDelay(float delaySeconds)
        {
            float elapsed = 0f;
            while (elapsed < delaySeconds)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }

            // Cleared before Hide so that Hide doesn't stop this coroutine as it finishes.
            _autoHideRoutine = null;
            Hide(null);
        }
    }
}
