/*
 * Animates a tutorial message panel. Show places it by anchor, widens the background from zero to
 * full width along X, waits briefly, and then fades the text in. Hide fades the text out,
 * collapses the background and deactivates the panel. Each transition is one coroutine, and
 * starting another stops the running one, so the latest call wins and the interrupted call's
 * callback never fires. Timing uses unscaled time capped per frame, so the animations still play
 * while game time is paused.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Project.Source.Tutorial
{
    public sealed class TutorialOverlayView : MonoBehaviour
    {
        /// <summary>
        /// Offsets from the screen edge in anchored-position units; the X margin is used only by
        /// the default top-left placement.
        /// </summary>
        const float CornerMarginX = 40f;
        const float CornerMarginY = 40f;
        /// <summary>
        /// Clamp the per-frame time delta used to drive the tween so a single long frame
        /// (editor pause, scene-load hitch, drag in the inspector) can't snap the currently
        /// running tween to its end value on the next tick.
        /// </summary>
        const float MaxAnimationFrameDelta = 0.05f;

        [SerializeField] RectTransform _panelRoot;
        [SerializeField] RectTransform _backgroundRoot;
        [SerializeField] TMP_Text _messageText;
        [SerializeField] float _backgroundRevealDuration = 0.34f;
        [SerializeField] float _backgroundCollapseDuration = 0.22f;
        [SerializeField] float _textFadeDelay = 0.08f;
        [SerializeField] float _textFadeDuration = 0.2f;
        [SerializeField] float _textHideDuration = 0.12f;

        Coroutine _animationRoutine;
        /// <summary>
        /// Set true at the start of ShowRoutine and false only at the end of HideRoutine, so it
        /// stays true through an interrupted hide.
        /// </summary>
        bool _isVisible;

        public bool IsVisible => _isVisible;

        void Awake()
        {
            if (_panelRoot != null)
            {
                _panelRoot.gameObject.SetActive(false);
            }
        }

        public void Show(string message, TutorialAnchor anchor, System.Action onShown)
        {
            // Without the required references the callback still fires, so a caller waiting on it
            // can carry on.
            if (_panelRoot == null || _backgroundRoot == null || _messageText == null)
            {
                onShown?.Invoke();
                return;
            }

            if (_animationRoutine != null)
            {
                StopCoroutine(_animationRoutine);
                _animationRoutine = null;
            }

            ApplyAnchor(anchor);
            _messageText.text = message;
            // Text and background are reset before activation, so an interrupted hide or an
            // earlier message doesn't flash at full size.
            _messageText.alpha = 0f;
            SetBackgroundScaleX(0f);
            _panelRoot.gameObject.SetActive(true);
            _animationRoutine = StartCoroutine(ShowRoutine(onShown));
        }

        public void Hide(System.Action onHidden)
        {
            if (!_isVisible)
            {
                onHidden?.Invoke();
                return;
            }

            if (_animationRoutine != null)
            {
                StopCoroutine(_animationRoutine);
                _animationRoutine = null;
            }

            _animationRoutine = StartCoroutine(HideRoutine(onHidden));
        }

        void ApplyAnchor(TutorialAnchor anchor)
        {
            switch (anchor)
            {
                case TutorialAnchor.Top:
                    AnchorPanel(_panelRoot, new Vector2(0.5f, 1f), new Vector2(0f, -CornerMarginY), new Vector2(0.5f, 1f));
                    break;
                case TutorialAnchor.Center:
                    AnchorPanel(_panelRoot, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(0.5f, 0.5f));
                    break;
                case TutorialAnchor.Bottom:
                    AnchorPanel(_panelRoot, new Vector2(0.5f, 0f), new Vector2(0f, CornerMarginY), new Vector2(0.5f, 0f));
                    break;
                default:
                    // Any anchor other than Top, Center or Bottom, including the TopLeft default
                    // used by callers, pins the panel's top-left corner inset by both margins.
                    AnchorPanel(_panelRoot, new Vector2(0f, 1f), new Vector2(CornerMarginX, -CornerMarginY), new Vector2(0f, 1f));
                    break;
            }
        }

        IEnumerator ShowRoutine(System.Action onShown)
        {
            _isVisible = true;

            float elapsed = 0f;
            // With a 0.34s reveal and 60 fps frames of about 0.0167s, this takes about 21 frames;
            // at 0.17s the normalized time is 0.5 and the ease gives 1 - 0.5³ = 0.875.
            while (elapsed < _backgroundRevealDuration)
            {
                elapsed += ClampedDelta();
                float normalized = Mathf.Clamp01(elapsed / _backgroundRevealDuration);
                float eased = EaseOutCubic(normalized);
                SetBackgroundScaleX(eased);
                yield return null;
            }

            // Covers a zero or negative duration, for which the loop never runs.
            SetBackgroundScaleX(1f);

            float textElapsed = 0f;
            while (textElapsed < _textFadeDelay)
            {
                textElapsed += ClampedDelta();
                yield return null;
            }

            textElapsed = 0f;
            while (textElapsed < _textFadeDuration)
            {
                textElapsed += ClampedDelta();
                float normalized = Mathf.Clamp01(textElapsed / _textFadeDuration);
                _messageText.alpha = EaseOutCubic(normalized);
                yield return null;
            }

            _messageText.alpha = 1f;
            // Cleared before the callback, so a Show or Hide called from inside it doesn't try to
            // stop this finishing routine.
            _animationRoutine = null;
            onShown?.Invoke();
        }

        IEnumerator HideRoutine(System.Action onHidden)
        {
            float textElapsed = 0f;
            while (textElapsed < _textHideDuration)
            {
                textElapsed += ClampedDelta();
                float normalized = Mathf.Clamp01(textElapsed / _textHideDuration);
                // Ease-in fade starts slowly and is fastest at the end; at half time alpha is 1 -
                // 0.125 = 0.875.
                _messageText.alpha = 1f - EaseInCubic(normalized);
                yield return null;
            }

            _messageText.alpha = 0f;

            float elapsed = 0f;
            while (elapsed < _backgroundCollapseDuration)
            {
                elapsed += ClampedDelta();
                float normalized = Mathf.Clamp01(elapsed / _backgroundCollapseDuration);
                float eased = EaseInCubic(normalized);
                SetBackgroundScaleX(1f - eased);
                yield return null;
            }

            SetBackgroundScaleX(0f);
            _messageText.alpha = 0f;
            _panelRoot.gameObject.SetActive(false);
            _isVisible = false;
            _animationRoutine = null;
            onHidden?.Invoke();
        }

        void SetBackgroundScaleX(float scaleX)
        {
            Vector3 scale = _backgroundRoot.localScale;
            // The clamp keeps the width inside 0..1, and Y and Z are forced to 1 so that only the
            // width animates.
            scale.x = Mathf.Clamp01(scaleX);
            scale.y = 1f;
            scale.z = 1f;
            _backgroundRoot.localScale = scale;
        }

        static float ClampedDelta()
        {
            // Unscaled time keeps tweens moving when timeScale is zero; with the cap, a 0.5s hitch
            // advances a tween by only 0.05s.
            return Mathf.Min(Time.unscaledDeltaTime, MaxAnimationFrameDelta);
        }

        static float EaseOutCubic(float t)
        {
            float inv = 1f - t;
            return 1f - (inv * inv * inv);
        }

        static float EaseInCubic(float t)
        {
            return t * t * t;
        }

        static void AnchorPanel(RectTransform rectTransform, Vector2 anchor, Vector2 anchoredPosition, Vector2 pivot)
        {
            rectTransform.anchorMin = anchor;
            rectTransform.anchorMax = anchor;
            rectTransform.pivot = pivot;
            rectTransform.anchoredPosition = anchoredPosition;
        }
    }
}
