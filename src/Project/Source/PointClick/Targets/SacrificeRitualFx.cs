/*
 * Plays the effects sequence after a sacrifice. A burn flash and a villager visual appear at once;
 * the villager visual hides after a set delay. One heart-break effect spawns per sacrificed
 * villager at fixed intervals, and the flash hides one interval after the last effect. All async
 * work shares one CancellationTokenSource, which Play cancels before starting a new run and which
 * is also cancelled on disable and destroy, so overlapping calls restart the sequence.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Project.Source.Core;
using UnityEngine;

namespace Project.Source.PointClick.Targets
{
    public sealed class SacrificeRitualFx : MonoBehaviour
    {
        [SerializeField]
        private string _heartBreakPrefabId = "health_break_fx";

        [SerializeField]
        private Transform _topPointFx;

        [SerializeField]
        private float _heartBreakInterval = 0.35f;

        [SerializeField]
        private float _heartBreakFxLifetime = 3f;

        [SerializeField]
        private Transform _burnFlashFx;

        [SerializeField]
        private Transform _sacrificeVillagerVisual;

        [SerializeField]
        private float _villagerVisibleDuration = 0.8f;

        /// <summary>
        /// Belongs to the running sequence. It is replaced on each PlayAsync call and cancelled and
        /// disposed in CancelPending.
        /// </summary>
        private CancellationTokenSource _cts;

        private void Awake()
        {
            // Ensures both visuals start hidden, even if they are active in the prefab.
            ResetVisuals();
        }

        private void OnDisable()
        {
            CancelPending();
            ResetVisuals();
        }

        private void OnDestroy()
        {
            CancelPending();
        }

        /// <summary>Вызывается из <see cref="SacrificeTarget"/> после жертвоприношения.</summary>
        public void Play(int sacrificedCount)
        {
            // A zero or negative count plays nothing and leaves any running sequence untouched.
            if (sacrificedCount <= 0)
            {
                return;
            }

            CancelPending();
            PlayAsync(sacrificedCount).Forget();
        }

        private async UniTaskVoid PlayAsync(int sacrificedCount)
        {
            // Created inside PlayAsync, after CancelPending has already cleared the previous
            // source.
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            try
            {
                ResetVisuals();

                PlayBurnFlash();
                ShowSacrificeVillager();
                // Runs without being awaited but uses the same token, so cancellation also stops
                // the pending hide.
                HideSacrificeVillagerAfterDelayAsync(_villagerVisibleDuration, token).Forget();

                // Example: a count of 3 with an interval of 0.35 spawns effects at 0, 0.35 and 0.7
                // seconds, and the flash hides at 1.05 seconds.
                for (int i = 0; i < sacrificedCount; i++)
                {
                    // Stops spawning further effects once cancelled; the delays also throw on
                    // cancellation, which the catch below absorbs.
                    token.ThrowIfCancellationRequested();
                    SpawnHeartBreakFx();

                    if (i < sacrificedCount - 1)
                    {
                        await UniTask.Delay(
                            TimeSpan.FromSeconds(_heartBreakInterval),
                            cancellationToken: token);
                    }
                }

                await UniTask.Delay(
                    TimeSpan.FromSeconds(_heartBreakInterval),
                    cancellationToken: token);
                HideBurnFlash();
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void PlayBurnFlash()
        {
            if (_burnFlashFx == null)
            {
                return;
            }

            // Deactivating first means activation happens again even if the flash was already
            // active.
            _burnFlashFx.gameObject.SetActive(false);
            _burnFlashFx.gameObject.SetActive(true);
        }

        private void ShowSacrificeVillager()
        {
            if (_sacrificeVillagerVisual == null)
            {
                return;
            }

            _sacrificeVillagerVisual.gameObject.SetActive(true);
        }

        private async UniTaskVoid HideSacrificeVillagerAfterDelayAsync(float delay, CancellationToken token)
        {
            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: token);
                if (_sacrificeVillagerVisual != null)
                {
                    _sacrificeVillagerVisual.gameObject.SetActive(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void HideBurnFlash()
        {
            if (_burnFlashFx != null)
            {
                _burnFlashFx.gameObject.SetActive(false);
            }
        }

        private void SpawnHeartBreakFx()
        {
            Transform spawnPoint = _topPointFx != null ? _topPointFx : transform;
            GameObject instance = Game.SpawnAt(_heartBreakPrefabId, spawnPoint.position, spawnPoint.rotation);
            if (instance == null)
            {
                return;
            }

            // The effect is destroyed after _heartBreakFxLifetime seconds, whether or not it has
            // finished.
            UnityEngine.Object.Destroy(instance, _heartBreakFxLifetime);
        }

        private void ResetVisuals()
        {
            if (_burnFlashFx != null)
            {
                _burnFlashFx.gameObject.SetActive(false);
            }

            if (_sacrificeVillagerVisual != null)
            {
                _sacrificeVillagerVisual.gameObject.SetActive(false);
            }
        }

        private void CancelPending()
        {
            // Cancelling makes the awaiting delays throw OperationCanceledException, which both
            // async methods catch.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
    }
}
