using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Source.Slideshow
{
    /// <summary>
    /// Full-screen black overlay above everything else, kept across scene loads. Fades run in
    /// unscaled time, because audio and time may be paused while the screen is dark.
    /// </summary>
    public sealed class ScreenFadeTransition : MonoBehaviour
    {
        private const float FadeDuration = 0.5f;
        /// <summary>Highest order a canvas accepts, so the overlay covers the HUD and the tutorial.</summary>
        private const int OverlaySortingOrder = short.MaxValue;

        private static ScreenFadeTransition _service;
        private static bool _gameplayIntroDeferred;

        private Image _overlay;

        /// <summary>0 is clear, 1 is fully black.</summary>
        public float Alpha { get; private set; }

        /// <summary>Created on first use, so it can be asked for at any time.</summary>
        public static ScreenFadeTransition Service
        {
            get
            {
                if (_service == null)
                {
                    var go = new GameObject(nameof(ScreenFadeTransition));
                    DontDestroyOnLoad(go);
                    _service = go.AddComponent<ScreenFadeTransition>();
                }

                return _service;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _service = null;
            _gameplayIntroDeferred = false;
        }

        /// <summary>
        /// Runs after the scene's Awake calls, so a bridge installed during scene load has already
        /// had the chance to defer it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void PlayGameplayIntro()
        {
            if (_gameplayIntroDeferred)
                return;

            ScreenFadeTransition service = Service;
            service.ForceAlpha(1f);
            service.StartCoroutine(service.FadeTo(0f));
        }

        /// <summary>
        /// Whoever defers the intro must fade the screen in itself, as the slideshow does when it
        /// ends.
        /// </summary>
        public static void DeferGameplayIntro()
        {
            _gameplayIntroDeferred = true;
        }

        private void Awake()
        {
            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.sortingOrder = OverlaySortingOrder;

            var overlay = new GameObject("Overlay");
            overlay.transform.SetParent(transform, false);
            _overlay = overlay.AddComponent<Image>();
            // Even a clear image would swallow UI clicks unless it ignores raycasts.
            _overlay.raycastTarget = false;

            RectTransform rect = _overlay.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;

            ForceAlpha(0f);
        }

        public void ForceAlpha(float alpha)
        {
            Alpha = alpha;
            _overlay.color = new Color(0f, 0f, 0f, alpha);
        }

        /// <summary>
        /// Meant for <c>yield return</c> inside a coroutine, or for StartCoroutine. Always takes
        /// the full duration, whatever the starting alpha.
        /// </summary>
        public IEnumerator FadeTo(float alpha)
        {
            float from = Alpha;
            for (float elapsed = 0f; elapsed < FadeDuration; elapsed += Time.unscaledDeltaTime)
            {
                ForceAlpha(Mathf.Lerp(from, alpha, elapsed / FadeDuration));
                yield return null;
            }

            ForceAlpha(alpha);
        }
    }
}
