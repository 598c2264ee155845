using System;
using System.Collections;
using Project.Source.Persistence;
using UnityEngine;

namespace Project.Source.Slideshow
{
    /// <summary>
    /// Intro slides shown one after another on the first start, while the game waits behind them.
    /// Later starts skip the slides but still fade the game in and release it.
    /// </summary>
    public sealed class SlideshowPresenter : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _slides = new GameObject[0];

        [SerializeField]
        private float _secondsPerSlide = 4f;

        private static bool _playing;
        private static bool _blockingExternal;

        public static SlideshowPresenter Current { get; private set; }

        /// <summary>True while a presenter plays or the bridge holds the external flag.</summary>
        public static bool IsBlocking => _playing || _blockingExternal;

        /// <summary>Raised once each time blocking ends.</summary>
        public static event Action Released;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Current = null;
            _playing = false;
            _blockingExternal = false;
            Released = null;
        }

        public static void SetBlockingExternal(bool blocking)
        {
            bool wasBlocking = IsBlocking;
            _blockingExternal = blocking;
            RaiseIfReleased(wasBlocking);
        }

        private static void SetPlaying(bool playing)
        {
            bool wasBlocking = IsBlocking;
            _playing = playing;
            RaiseIfReleased(wasBlocking);
        }

        private static void RaiseIfReleased(bool wasBlocking)
        {
            if (wasBlocking && !IsBlocking)
                Released?.Invoke();
        }

        private void Awake()
        {
            Current = this;
            // Counts as playing from the moment it exists, so a Start that runs before ours
            // already sees the block.
            SetPlaying(true);

            foreach (GameObject slide in _slides)
            {
                if (slide != null)
                    slide.SetActive(false);
            }
        }

        private void Start()
        {
            StartCoroutine(Play());
        }

        private IEnumerator Play()
        {
            if (!PlayerPrefsStorage.GetBool(PlayerSaveKey.IntroSlideshowSeen))
            {
                foreach (GameObject slide in _slides)
                {
                    if (slide == null)
                        continue;

                    slide.SetActive(true);
                    yield return WaitUnscaled(_secondsPerSlide);
                    slide.SetActive(false);
                }

                // Saved only once every slide was shown, so a start cut short shows them again.
                PlayerPrefsStorage.SetBool(PlayerSaveKey.IntroSlideshowSeen, true);
            }

            // Black in the same frame the last slide goes, so the game is first seen fading in.
            ScreenFadeTransition.Service.ForceAlpha(1f);
            yield return ScreenFadeTransition.Service.FadeTo(0f);

            // As in the bridge's fallback, the game resumes only after the screen is clear.
            AudioListener.pause = false;
            SetPlaying(false);
            SetBlockingExternal(false);
        }

        /// <summary>Time is not scaled here, since the game may be paused under the slides.</summary>
        private static IEnumerator WaitUnscaled(float seconds)
        {
            for (float elapsed = 0f; elapsed < seconds; elapsed += Time.unscaledDeltaTime)
                yield return null;
        }
    }
}
