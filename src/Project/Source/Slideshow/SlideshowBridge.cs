using System.Collections;
using Project.Source.Core;
using UnityEngine;

namespace Project.Source.Slideshow
{
    /// <summary>
    /// Startup bridge that pauses audio and blocks gameplay behind the splash, with a fallback fade
    /// if no presenter can be made.
    /// </summary>
    [StoneBridge]
    public sealed class SlideshowBridge : IStoneBridge
    {
        public void Install()
        {
            // Игровое интро откладывается до окончания сплэша.
            ScreenFadeTransition.DeferGameplayIntro();

            // На время сплэша звук ставится на паузу.
            AudioListener.pause = true;
            SlideshowPresenter.SetBlockingExternal(true);

            if (ResolvePresenter() == null)
            {
                // Сплэш не создан — сами проигрываем интро-фейд и снимаем флаги,
                // иначе игра зависнет за паузой и оверлеем.
                Debug.LogError("[SlideshowBridge] Failed to create SlideshowPresenter.");
                // Starts the fallback from fully opaque so the fade runs from black to clear.
                ScreenFadeTransition.Service.ForceAlpha(1f);
                ScreenFadeTransition.Service.StartCoroutine(FallbackIntroFade());
            }
        }

        private static SlideshowPresenter ResolvePresenter()
        {
            if (SlideshowPresenter.Current != null)
                return SlideshowPresenter.Current;

            // Prefers the spawned prefab; if it is absent or lacks the component, a bare object
            // with a new presenter is created instead.
            GameObject root = Game.Spawn("SlideshowSystem");
            if (root != null)
            {
                SlideshowPresenter presenter = root.GetComponent<SlideshowPresenter>();
                if (presenter != null)
                    return presenter;

                Debug.LogError("[SlideshowBridge] SlideshowSystem prefab is missing SlideshowPresenter.");
            }

            root = new GameObject("SlideshowSystem");
            // AddComponent on a new object returns a component, so null from ResolvePresenter is
            // not expected from this path.
            return root.AddComponent<SlideshowPresenter>();
        }

        // Опускание затемнения до прозрачности, затем снятие обоих внешних флагов сплэша.
        private static IEnumerator FallbackIntroFade()
        {
            // Audio and the blocking flag are released only after the fade ends, so the game never
            // resumes under a dark screen.
            yield return ScreenFadeTransition.Service.FadeTo(0f);
            AudioListener.pause = false;
            SlideshowPresenter.SetBlockingExternal(false);
        }
    }
}
