/*
 * Drives the golem's Animator from its navigation speed, its health changes and its melee attack
 * events, and times melee damage to the attack animations. Each frame, Update sets the walking
 * flag from the NavMeshAgent speed. When a light or hard attack is pending, Update asks
 * MeleeAttackComponent to apply its stored damage once the matching Animator state has played far
 * enough. Attack clips are sped up or slowed so that one clip fits the attack cooldown. Drops in
 * health become hit reactions sized by the damage taken.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.UnitsBehaviour.Golem
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(HealthComponent))]
    public sealed class GolemAnimation : MonoBehaviour
    {
        /// <summary>
        /// Clip lengths in seconds. EnsureAttackSpeedsInitialized divides them by the attack
        /// cooldowns to get playback speeds, which are clamped between 0.25 and 3.
        /// </summary>
        private const float LightHitClipLength = 1.633f;
        private const float HardHitClipLength = 2.233f;
        private const float MinPlaybackSpeed = 0.25f;
        private const float MaxPlaybackSpeed = 3f;

        /// <summary>
        /// Parameter hashes are computed once and shared by every instance, so Animator calls need
        /// no string lookups.
        /// </summary>
        private static readonly int IsWalkingId = Animator.StringToHash("IsWalking");
        private static readonly int HardHitId = Animator.StringToHash("HardHit");
        private static readonly int LightHitId = Animator.StringToHash("LightHit");
        private static readonly int AttackSpeedId = Animator.StringToHash("AttackSpeed");

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private float _minWalkSpeed = 0.15f;

        [SerializeField]
        private float _hardHitDamageThreshold = 15f;

        private NavMeshAgent _agent;
        private HealthComponent _health;
        private MeleeAttackComponent _meleeAttack;
        /// <summary>
        /// Last health value seen, so that OnHealthChanged can measure damage as a difference.
        /// </summary>
        private float _previousHealth;
        /// <summary>
        /// Mirrors the Animator's IsWalking value, so SetBool is called only when it changes.
        /// </summary>
        private bool _isWalking;
        private float _lightHitPlaybackSpeed = 1f;
        private float _hardHitPlaybackSpeed = 1f;
        private bool _speedsInitialized;
        /// <summary>
        /// Set when an attack trigger fires and cleared when Update applies its damage, so each
        /// trigger applies damage at most once.
        /// </summary>
        private bool _pendingLightHitImpact;
        private bool _pendingHardHitImpact;

        public event Action OnHardHitStarted;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            _health = GetComponent<HealthComponent>();
            _meleeAttack = GetComponent<MeleeAttackComponent>();

            // Falls back to an Animator on this object or on a child when none is assigned.
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
        }

        private void Start()
        {
            // Seeding the baseline before subscribing means the first change is measured from the
            // health at start.
            _previousHealth = _health.CurrentHealth;
            _health.OnHealthChanged += OnHealthChanged;

            // MeleeAttackComponent has no RequireComponent, so its events are hooked only when it
            // is present.
            if (_meleeAttack != null)
            {
                _meleeAttack.OnAttackPerformed += PlayAttack;
                _meleeAttack.OnHardHitPerformed += OnHardHitPerformed;
            }
        }

        private void OnDestroy()
        {
            _health.OnHealthChanged -= OnHealthChanged;

            if (_meleeAttack != null)
            {
                _meleeAttack.OnAttackPerformed -= PlayAttack;
                _meleeAttack.OnHardHitPerformed -= OnHardHitPerformed;
            }
        }

        private void Update()
        {
            var speed = _agent.velocity.magnitude;
            // An agent speed at or above _minWalkSpeed counts as walking. For example, 0.1 against
            // the default of 0.15 makes the golem idle.
            SetWalking(speed >= _minWalkSpeed);

            if (_animator == null)
            {
                return;
            }

            var state = _animator.GetCurrentAnimatorStateInfo(0);

            // Damage waits until the LightHit state reaches 60% of its normalized time. The >=
            // test still fires when a frame jumps past 0.6.
            if (_pendingLightHitImpact && state.IsName("LightHit") && state.normalizedTime >= 0.6f)
            {
                _pendingLightHitImpact = false;
                _meleeAttack?.ApplyPendingDamage();
            }

            // Hard hits land later, at 90% of the HardHit state.
            if (_pendingHardHitImpact && state.IsName("HardHit") && state.normalizedTime >= 0.9f)
            {
                _pendingHardHitImpact = false;
                _meleeAttack?.ApplyPendingHardHitDamage();
            }
        }

        public void SetWalking(bool isWalking)
        {
            if (_isWalking == isWalking)
            {
                return;
            }

            _isWalking = isWalking;
            _animator?.SetBool(IsWalkingId, isWalking);
        }

        public void PlayHardHit()
        {
            if (_animator == null)
            {
                return;
            }

            EnsureAttackSpeedsInitialized();
            _animator.SetFloat(AttackSpeedId, _hardHitPlaybackSpeed);
            _animator.SetTrigger(HardHitId);
            _pendingHardHitImpact = true;
        }

        private void OnHardHitPerformed()
        {
            PlayHardHit();
            OnHardHitStarted?.Invoke();
        }

        public void PlayLightHit()
        {
            _animator?.SetTrigger(LightHitId);
        }

        public void PlayAttack()
        {
            if (_animator == null)
            {
                return;
            }

            // The speed is written before the state check, so it is current even when the trigger
            // is skipped.
            EnsureAttackSpeedsInitialized();
            _animator.SetFloat(AttackSpeedId, _lightHitPlaybackSpeed);

            // While LightHit is already playing, the attack does not restart the clip and arms no
            // new pending impact.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("LightHit"))
            {
                return;
            }

            // Clearing any leftover trigger first stops a stale one from replaying the clip once
            // more after this one.
            _animator.ResetTrigger(LightHitId);
            _animator.SetTrigger(LightHitId);
            _pendingLightHitImpact = true;
        }

        public void PlayHit(float damage)
        {
            // With the default threshold of 15, damage of 20 plays the hard reaction and damage of
            // 10 plays the light one.
            if (damage >= _hardHitDamageThreshold)
            {
                PlayHardHit();
            }
            else
            {
                PlayLightHit();
            }
        }

        /// <summary>
        /// Runs on the first attack that finds melee stats, and until then both speeds stay at 1.
        /// Example: an attackCooldown of 0.8 gives 1.633 / 0.8 ≈ 2.04, inside the clamp, while 0.4
        /// gives about 4.08, which is clamped to 3.
        /// </summary>
        private void EnsureAttackSpeedsInitialized()
        {
            if (_speedsInitialized)
            {
                return;
            }

            if (_meleeAttack?.Stats == null)
            {
                return;
            }

            _speedsInitialized = true;
            _lightHitPlaybackSpeed = Mathf.Clamp(
                LightHitClipLength / _meleeAttack.Stats.attackCooldown,
                MinPlaybackSpeed,
                MaxPlaybackSpeed);
            _hardHitPlaybackSpeed = Mathf.Clamp(
                HardHitClipLength / _meleeAttack.Stats.hardHitCooldown,
                MinPlaybackSpeed,
                MaxPlaybackSpeed);
        }

        private void OnHealthChanged(float currentHealth, float maxHealth)
        {
            // Heals and unchanged values only move the baseline. A drop from 100 to 80 passes 20
            // to PlayHit before the baseline becomes 80.
            if (currentHealth >= _previousHealth)
            {
                _previousHealth = currentHealth;
                return;
            }

            PlayHit(_previousHealth - currentHealth);
            _previousHealth = currentHealth;
        }
    }
}
