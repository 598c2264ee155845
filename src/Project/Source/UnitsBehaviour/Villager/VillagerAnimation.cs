/*
 * Drives a villager's Animator from two sources: it polls the behaviour's state every LateUpdate,
 * and it listens to the health component's change event for hit reactions. Start records the
 * starting state and health, applies that state once, and then subscribes; OnDestroy unsubscribes.
 * Walking is derived from the agent's speed, but only while wandering or following. Once death
 * begins, the _isDead flag halts all further animation updates, the agent is disabled and the
 * GameObject is destroyed after a delay.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.UnitsBehaviour.Villager
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(VillagerBehaviour))]
    public sealed class VillagerAnimation : MonoBehaviour
    {
        /// <summary>
        /// Parameter names are hashed once so Animator calls skip string lookups; the names must
        /// match the controller's parameters.
        /// </summary>
        private static readonly int IsWalkingId = Animator.StringToHash("IsWalking");
        private static readonly int IsDeadId = Animator.StringToHash("IsDead");
        private static readonly int HurtId = Animator.StringToHash("Hurt");

        [SerializeField] private Animator _animator;
        /// <summary>
        /// Speed in units per second at or above which the walking animation plays; with the
        /// default 0.15, a velocity of 0.1 counts as standing.
        /// </summary>
        [SerializeField] private float _minWalkSpeed = 0.15f;
        /// <summary>
        /// Seconds BeginDeath waits before destroying the whole GameObject.
        /// </summary>
        [SerializeField] private float _deathAnimDuration = 2f;

        private NavMeshAgent _agent;
        private VillagerBehaviour _behaviour;
        /// <summary>
        /// Last state seen by LateUpdate, so ApplyState runs only when the state actually changes.
        /// </summary>
        private VillagerStateId _previousState;

        private HealthComponent _health;
        /// <summary>
        /// Baseline for the next health event, used to tell damage from healing.
        /// </summary>
        private float _previousHealth;

        /// <summary>
        /// Cached so SetWalking skips redundant Animator writes.
        /// </summary>
        private bool _isWalking;
        private bool _isDead;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            _behaviour = GetComponent<VillagerBehaviour>();
            // May be null; every use below is null-checked.
            _health = GetComponent<HealthComponent>();

            // Falls back to the first Animator on this object or its children when none is
            // assigned in the inspector.
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
        }

        private void Start()
        {
            // Read in Start rather than Awake because Start runs after every Awake, so the
            // behaviour's state machine already exists.
            _previousState = _behaviour.CurrentState;
            _previousHealth = _health != null ? _health.CurrentHealth : 0f;

            // If the villager starts out Dead, this begins the death sequence immediately.
            ApplyState(_previousState);

            if (_health != null)
            {
                _health.OnHealthChanged += OnHealthChanged;
            }
        }

        private void OnDestroy()
        {
            if (_health != null)
            {
                _health.OnHealthChanged -= OnHealthChanged;
            }
        }

        /// <summary>
        /// LateUpdate runs after Update, so a state change made by the behaviour's Tick this frame
        /// is already visible here.
        /// </summary>
        private void LateUpdate()
        {
            if (_isDead)
            {
                return;
            }

            VillagerStateId currentState = _behaviour.CurrentState;

            if (currentState != _previousState)
            {
                ApplyState(currentState);
                _previousState = currentState;
            }

            // In other states the walking flag keeps its last value unless ApplyState cleared it
            // (Sacrifice, or Dead through BeginDeath).
            if (currentState == VillagerStateId.Wandering ||
                currentState == VillagerStateId.FollowingGolem)
            {
                SetWalking(_agent.velocity.magnitude >= _minWalkSpeed);
            }
        }

        private void ApplyState(VillagerStateId state)
        {
            switch (state)
            {
                case VillagerStateId.Wandering:
                case VillagerStateId.FollowingGolem:
                    SetDead(false);
                    break;

                case VillagerStateId.Sacrifice:
                    SetWalking(false);
                    SetDead(false);
                    break;

                case VillagerStateId.Dead:
                    BeginDeath();
                    break;

                // Hidden changes no Animator parameters; the behaviour deactivates the whole
                // object instead.
                case VillagerStateId.Hidden:
                    break;
            }
        }

        // ── Health-driven hit reaction ────────────────────────────────────────

        private void OnHealthChanged(float currentHealth, float maxHealth)
        {
            // Only a drop in health counts as a hit. For example, 10 → 7 plays Hurt, while 7 → 9
            // or an equal value only moves the baseline.
            if (_isDead || currentHealth >= _previousHealth)
            {
                _previousHealth = currentHealth;
                return;
            }

            PlayHurt();
            _previousHealth = currentHealth;
        }

        private void PlayHurt()
        {
            if (_isDead || _animator == null)
            {
                return;
            }

            _animator.ResetTrigger(HurtId);
            _animator.SetTrigger(HurtId);
        }

        // ── Death ────────────────────────────────────────────────────────────

        public void BeginDeath()
        {
            // Both DeadState.Enter and ApplyState(Dead) call this; the flag turns repeat calls
            // into no-ops, so only one destroy coroutine ever starts.
            if (_isDead)
            {
                return;
            }

            _isDead = true;
            SetWalking(false);
            SetDead(true);

            if (_agent != null)
            {
                // Stops the agent moving while the death animation plays.
                _agent.enabled = false;
            }

            StartCoroutine(DestroyAfterDelay());
        }

        // ── Private helpers ──────────────────────────────────────────────────

        private void SetWalking(bool isWalking)
        {
            if (_isWalking == isWalking)
            {
                return;
            }

            _isWalking = isWalking;

            _animator?.SetBool(IsWalkingId, isWalking);
        }

        private void SetDead(bool isDead)
        {
            _animator?.SetBool(IsDeadId, isDead);
        }

        /// <summary>
        /// Runs as a coroutine on this component, so it stops if the object is deactivated or
        /// destroyed before the delay ends.
        /// </summary>
        private System.Collections.IEnumerator DestroyAfterDelay()
        {
            yield return new WaitForSeconds(_deathAnimDuration);
            Destroy(gameObject);
        }
    }
}
