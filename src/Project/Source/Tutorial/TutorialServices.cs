/*
 * Front for tutorial callers: a statically registered instance forwards Show and Hide to a bound
 * presenter and re-raises its Shown and Hidden events. Until a presenter is bound, Show does
 * nothing and Hide only runs its callback.
 */
using System;
using UnityEngine;

namespace Project.Source.Tutorial
{
    public sealed class TutorialServices
    {
        public static TutorialServices Instance { get; private set; }

        TutorialPresenter _presenter;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            // Reset at play start, so an instance from an earlier play session isn't reused.
            Instance = null;
        }

        public event Action Shown;
        public event Action Hidden;

        public bool IsVisible => _presenter != null && _presenter.IsVisible;

        internal void BindPresenter(TutorialPresenter presenter)
        {
            _presenter = presenter;
        }

        public static void Register(TutorialServices services)
        {
            // The most recently registered instance replaces any earlier one.
            Instance = services;
        }

        public void Show(string message, TutorialAnchor anchor = TutorialAnchor.TopLeft)
        {
            Show(new TutorialStepData(message, anchor));
        }

        public void Show(TutorialStepData step)
        {
            if (_presenter == null)
            {
                return;
            }

            _presenter.Show(step);
        }

        public void Hide()
        {
            Hide(null);
        }

        public void Hide(Action onComplete)
        {
            if (_presenter == null)
            {
                // The callback still runs, so callers chaining on it can carry on.
                onComplete?.Invoke();
                return;
            }

            _presenter.Hide(onComplete);
        }

        internal void NotifyShown()
        {
            Shown?.Invoke();
        }

        internal void NotifyHidden()
        {
            Hidden?.Invoke();
        }
    }
}
