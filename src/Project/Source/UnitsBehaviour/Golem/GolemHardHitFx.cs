using System.Threading;
using Cysharp.Threading.Tasks;
using Project.Source.Core;
using UnityEngine;

namespace Project.Source.UnitsBehaviour.Golem
{
    /// <summary>
    /// Spawns the golem's HardHit ground FX at the impact frame of its HardHit animation.
    ///
    /// Hooks the animation's <see cref="GolemAnimation.OnHardHitStarted"/> event and polls the Animator
    /// until the HardHit state has passed the configured impact normalized time. It then spawns the FX
    /// from the prefab id at the hard-hit point and puts it on the ground below that point.
    /// If the Animator is missing, the state never appears within the timeout, or the Animator leaves
    /// the state before the impact time, nothing spawns.
    /// </summary>
    public sealed class GolemHardHitFx : MonoBehaviour
    {
        /// <summary>
        /// Compared against shortNameHash, so the Animator state must be named exactly "HardHit" on
        /// layer 0.
        /// </summary>
        static readonly int HardHitStateHash = Animator.StringToHash("HardHit");

        [SerializeField] GolemAnimation _animation;
        [SerializeField] Animator _animator;
        [SerializeField] Transform _spawnPoint;
        /// <summary>
        /// Looked up through Core.Game.SpawnAt; an id it cannot resolve gives null and nothing
        /// spawns.
        /// </summary>
        [SerializeField] string _prefabId = "hard_hit_fx";

        /// <summary>
        /// Fraction of the HardHit clip at which the FX appears; at 0.82 on a 1.5 s clip that is
        /// about 1.23 s in.
        /// </summary>
        [SerializeField, Range(0f, 1f)] float _impactNormalizedTime = 0.82f;

        /// <summary>
        /// Seconds of frame deltas to wait for the Animator to enter HardHit before the swing is
        /// given up.
        /// </summary>
        [SerializeField] float _stateWaitTimeout = 3f;

        [SerializeField] float _lifetime = 3f;

        /// <summary>
        /// Every layer except layer 2, which Unity reserves as Ignore Raycast.
        /// </summary>
        [SerializeField] LayerMask _groundMask = ~(1 << 2);

        CancellationTokenSource _cts;

        void Awake()
        {
            // Fallbacks only fill fields left empty in the inspector; assigned references win.
            if (_animation == null) _animation = GetComponent<GolemAnimation>();
            if (_animator == null) _animator = GetComponentInChildren<Animator>();

            if (_spawnPoint == null)
            {
                // Includes inactive children, so a disabled HardHitPoint is still found; the first
                // match by name is used.
                foreach (var t in GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "HardHitPoint")
                    {
                        _spawnPoint = t;
                        break;
                    }
                }
            }
        }

        void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable, so a disabled golem never arms a
            // swing.
            if (_animation != null) _animation.OnHardHitStarted += OnHardHitStarted;
        }

        void OnDisable()
        {
            if (_animation != null) _animation.OnHardHitStarted -= OnHardHitStarted;
            // A disabled golem must not spawn the FX of a swing still being polled.
            CancelPending();
        }

        void OnDestroy() => CancelPending();

        void OnHardHitStarted()
        {
            // Each HardHit restarts the cycle — cancel the previous one before arming the next,
            // so a re-hit mid-window can't spawn the earlier swing late.
            CancelPending();
            PlayAsync().Forget();
        }

        async UniTaskVoid PlayAsync()
        {
            // Checked before the token is created, so with no Animator nothing is left to cancel.
            if (_animator == null) return;

            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                // The event can fire before the Animator has entered the HardHit state;
                // the timeout gives up on a swing whose state never appears.
                if (!await WaitForHardHitState(token)) return;

                // Poll until the HardHit state reaches the impact time. Leaving the state
                // before that abandons the swing without spawning anything.
                while (true)
                {
                    token.ThrowIfCancellationRequested();

                    var state = _animator.GetCurrentAnimatorStateInfo(0);
                    // The Animator left HardHit before the impact time, so this swing spawns
                    // nothing.
                    if (state.shortNameHash != HardHitStateHash) return;
                    // Any value at or past the threshold counts, so a frame that skips over it
                    // still spawns once.
                    if (state.normalizedTime >= _impactNormalizedTime) break;

                    await UniTask.Yield(PlayerLoopTiming.Update, token);
                }

                SpawnFx();
            }
            catch (System.OperationCanceledException)
            {
                // Swing aborted (or re-hit) — swallow silently; nothing to clean up.
            }
        }

        async UniTask<bool> WaitForHardHitState(CancellationToken token)
        {
            float elapsed = 0f;
            while (elapsed < _stateWaitTimeout)
            {
                token.ThrowIfCancellationRequested();

                if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == HardHitStateHash) return true;

                await UniTask.Yield(PlayerLoopTiming.Update, token);
                // Added after the yield, so the first check costs no time and the wait is measured
                // in scaled time.
                elapsed += Time.deltaTime;
            }
            return false;
        }

        void SpawnFx()
        {
            var point = _spawnPoint != null ? _spawnPoint : transform;

            // Snap to the ground below the impact point; fall back to the impact position
            // when nothing is hit.
            var spawnPosition = ResolveGroundPosition(point.position);

            // Yaw-only, so the effect always stands upright.
            var rotation = Quaternion.Euler(0f, point.rotation.eulerAngles.y, 0f);

            var fx = Core.Game.SpawnAt(_prefabId, spawnPosition, rotation);
            if (fx == null) return;

            // Removes the FX after _lifetime seconds whatever the prefab does itself.
            UnityEngine.Object.Destroy(fx, _lifetime);
        }

        Vector3 ResolveGroundPosition(Vector3 origin)
        {
            // Starts 3 units above the impact point and reaches 6 units down, so ground from 3
            // above to 3 below is found; e.g. origin y=1 checks y=4 down to y=-2.
            if (Physics.Raycast(origin + Vector3.up * 3f, Vector3.down, out var hit, 6f, _groundMask, QueryTriggerInteraction.Ignore))
                return hit.point;

            return origin;
        }

        void CancelPending()
        {
            // Cancels before disposing so a pending Yield ends with OperationCanceledException,
            // which PlayAsync catches.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
    }
}
