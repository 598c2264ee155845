/*
 * Runs a villager's lifecycle as a five-state machine (Wandering, FollowingGolem, Hidden,
 * Sacrifice, Dead), built in Awake and ticked every Update. Public methods called by clicks,
 * golems, hiding spots and the wave system only request transitions. Each nested state class does
 * its setup in Enter, its per-frame work in Tick and its cleanup in Exit, reaching into the
 * owner's private fields. The owner holds the shared data: agent, highlight, followed golem,
 * wander timers and hidden exit position. Death arrives through the health component's OnDeath
 * event, and Dead refuses every exit.
 */
using System;

using Project.Source.PointClick;
using Project.Source.PointClick.Targets;
using Project.Source.Tutorial;
using Project.Source.UnitsBehaviour.Golem;

using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.UnitsBehaviour.Villager
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(HealthComponent))]
    public sealed class VillagerBehaviour : MonoBehaviour, IPrimaryInteractable, IEscortTarget, ISecondaryInteractable
    {
        /// <summary>
        /// Bounds in seconds for the pause between wander legs; ResetWanderPause draws a new value
        /// from them.
        /// </summary>
        private const float WanderPauseMin = 2f;
        private const float WanderPauseMax = 7f;
        /// <summary>
        /// Used both for the random offset and for the NavMesh sample radius, so a snapped wander
        /// point can lie up to about 12 units from the villager.
        /// </summary>
        private const float WanderRadius = 6f;
        /// <summary>
        /// Becomes the agent's stoppingDistance while following a golem.
        /// </summary>
        private const float FollowDistance = 1.5f;

        private NavMeshAgent _agent;
        private EntityStateMachine<VillagerStateId> _fsm;
        private UnitHighlightBinding _highlight;
        private Collider _collider;
        private HealthComponent _health;

        /// <summary>
        /// Golem currently followed. It is cleared by FollowingGolem's Exit, by Hidden and
        /// Sacrifice entry, and by RemoveForSacrifice.
        /// </summary>
        private GolemBehaviour _followGolem;

        /// <summary>
        /// Raised the instant a villager begins following a golem.
        /// </summary>
        public static event Action<VillagerBehaviour> FollowStarted;

        /// <summary>
        /// Runs before the first scene loads and drops any handlers left on the static event, since
        /// static fields outlive individual scenes.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ResetSessionState()
        {
            FollowStarted = null;
        }
        private Vector3 _hiddenExitPosition;

        private float _wanderTimer;
        private float _wanderPauseDuration;

        /// <summary>
        /// Set by SacrificeState.Tick; it is the only thing that lets Sacrifice exit.
        /// </summary>
        private bool _ritualComplete;

        public Transform EscortPoint => transform;

        // ── Public API ───────────────────────────────────────────────────────

        public VillagerStateId CurrentState => _fsm.Current;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            // The same binding serves selection and the persistent highlight shown while
            // following.
            _highlight = new UnitHighlightBinding(transform, includeTopMarker: true);
            // Built in Awake so CurrentState is valid for other components' Start; the constructor
            // enters Wandering immediately.
            _fsm = BuildStateMachine();

            _collider = GetComponent<Collider>();
            // Paired with the Unregister call in OnDestroy.
            TutorialColliderRegistry.Register(TutorialColliderGroup.Villagers, _collider);

            _health = GetComponent<HealthComponent>();

            if (_health != null)
            {
                _health.OnDeath += HandleKilled;
            }
        }

        private void OnDestroy()
        {
            TutorialColliderRegistry.Unregister(TutorialColliderGroup.Villagers, _collider);

            if (_health != null)
            {
                _health.OnDeath -= HandleKilled;
            }
        }

        private void Update()
        {
            _fsm.Tick();
        }

        public void OnPrimaryIntent(HitResult hit)
        {
            // If no selection service exists, the click does nothing.
            PointClickServices.Instance?.Selection.SelectTarget(this, _highlight);
        }

        public void OnSecondaryIntent(HitResult hit)
        {
            PointClickServices.Instance?.Selection.SelectCommandTarget(this, _highlight);
        }

        public void BeginFollow(GolemBehaviour golem)
        {
            if (golem == null)
            {
                return;
            }

            // The current wave phase may forbid villager orders.
            if (WaveSystem.Current != null && !WaveSystem.Current.AllowsVillagerOrders)
            {
                return;
            }

            // Remembered so a refused transition can restore the previous link.
            GolemBehaviour previousGolem = _followGolem;
            _followGolem = golem;
            // The link and registration are made before the request and undone below if the
            // request is refused.
            golem.RegisterFollower(this);
            // If the villager is Hidden, Sacrifice or Dead this request is refused, and the link
            // and registration are taken back.
            if (!_fsm.RequestState(VillagerStateId.FollowingGolem))
            {
                golem.UnregisterFollower(this);
                _followGolem = previousGolem;
                return;
            }

            // Following again re-enters the state without its Exit, so a golem followed before
            // is left here.
            if (previousGolem != golem)
            {
                previousGolem?.UnregisterFollower(this);
            }
        }

        public void ReleaseFromGolem()
        {
            // Only FollowingGolem is left here; in any other state the call does nothing.
            // FollowingGolem's Exit handles unregistering from the golem.
            if (_fsm.Current != VillagerStateId.FollowingGolem)
            {
                return;
            }

            TryRequestState(VillagerStateId.Wandering);
        }

        public void BeginSacrifice()
        {
            // The result is ignored; from Hidden or Dead the request is silently refused, because
            // those transitions are undeclared or Dead refuses exit.
            _fsm.RequestState(VillagerStateId.Sacrifice);
        }

        /// <summary>
        /// Removes a sacrificed villager from the scene. Unregisters from the followed golem
        /// right away rather than waiting for a later state exit.
        /// </summary>
        public void RemoveForSacrifice()
        {
            _agent.ResetPath();
            _followGolem?.UnregisterFollower(this);
            _followGolem = null;
            // The object is destroyed without any state Exit running.
            Destroy(gameObject);
        }

        private void HandleKilled()
        {
            // Refused while Hidden (undeclared) or already Dead. During Sacrifice it succeeds only
            // after that state's first Tick has set _ritualComplete.
            TryRequestState(VillagerStateId.Dead);
        }

        public void BeginHidden()
        {
            // Declared only from FollowingGolem. HiddenState.Enter deactivates the GameObject, so
            // Update and Tick stop until EndHidden.
            _fsm.RequestState(VillagerStateId.Hidden);
        }

        public void EndHidden(Vector3 exitPosition)
        {
            if (_fsm.Current != VillagerStateId.Hidden)
            {
                return;
            }

            // Stored before the request because HiddenState.Exit, which runs inside it, warps the
            // agent to this point.
            _hiddenExitPosition = exitPosition;
            // Reactivated first so the agent re-enabled in HiddenState.Exit sits on an active
            // object when it is warped.
            gameObject.SetActive(true);
            TryRequestState(VillagerStateId.Wandering);
        }

        /// <summary>
        /// True while the villager is following a golem.
        /// </summary>
        public bool IsFollowingGolem =>
            _fsm != null && _fsm.Current == VillagerStateId.FollowingGolem;

        /// <summary>
        /// True unless the villager is hidden or dead.
        /// </summary>
        public bool IsAvailableForWaveStart
        {
            get
            {
                // False before Awake has built the machine.
                if (_fsm == null)
                {
                    return false;
                }

                VillagerStateId state = _fsm.Current;
                return state != VillagerStateId.Hidden && state != VillagerStateId.Dead;
            }
        }

        internal bool TryRequestState(VillagerStateId state)
        {
            return _fsm.RequestState(state);
        }

        internal bool HasReachedDestination()
        {
            // While off the mesh or while a path is still being computed, the villager counts as
            // not arrived, so the wander timer does not advance.
            if (!_agent.isOnNavMesh || _agent.pathPending)
            {
                return false;
            }

            if (!_agent.hasPath)
            {
                // No path counts as arrived, for example at start or after ResetPath, which lets
                // wandering pick its first destination once the pause ends.
                return true;
            }

            return _agent.remainingDistance <= _agent.stoppingDistance;
        }

        internal void TrySetFollowDestination(Vector3 destination)
        {
            NavMeshAgentUtility.SetDestinationIfReady(_agent, destination);
        }

        internal void PickWanderDestination()
        {
            Vector3 origin = transform.position;
            // The offset lies in the XZ plane; an offset of (3, -2) gives a candidate at origin +
            // (3, 0, -2), which is then snapped to the nearest NavMesh point.
            Vector2 offset = UnityEngine.Random.insideUnitCircle * WanderRadius;
            Vector3 candidate = origin + new Vector3(offset.x, 0f, offset.y);

            // If no surface lies within range, nothing moves, and the next attempt comes after
            // another full pause.
            if (NavMesh.SamplePosition(candidate, out NavMeshHit hit, WanderRadius, NavMesh.AllAreas))
            {
                NavMeshAgentUtility.SetDestinationIfReady(_agent, hit.position);
            }
        }

        internal void ResetWanderPause()
        {
            // Unity's float Range returns a value from 2 to 7 inclusive.
            _wanderPauseDuration = UnityEngine.Random.Range(WanderPauseMin, WanderPauseMax);
        }

        // ── State machine wiring ─────────────────────────────────────────────

        private EntityStateMachine<VillagerStateId> BuildStateMachine()
        {
            // Every state used as a transition target needs an entry, because the machine indexes
            // this dictionary directly when switching.
            var states = new System.Collections.Generic.Dictionary<VillagerStateId, IEntityState>
            {
                [VillagerStateId.Wandering] = new WanderingState(this),
                [VillagerStateId.FollowingGolem] = new FollowingGolemState(this),
                [VillagerStateId.Hidden] = new HiddenState(this),
                [VillagerStateId.Sacrifice] = new SacrificeState(this),
                [VillagerStateId.Dead] = new DeadState(this)
            };

            // Pairs not listed are refused: Dead has no way out, Sacrifice leads only to Dead,
            // Hidden returns only to Wandering and can be entered only from FollowingGolem.
            var transitions = new[]
            {
                (VillagerStateId.Wandering, VillagerStateId.FollowingGolem),
                (VillagerStateId.Wandering, VillagerStateId.Sacrifice),
                (VillagerStateId.Wandering, VillagerStateId.Dead),

                (VillagerStateId.FollowingGolem, VillagerStateId.Wandering),
                (VillagerStateId.FollowingGolem, VillagerStateId.Sacrifice),
                (VillagerStateId.FollowingGolem, VillagerStateId.Dead),
                (VillagerStateId.FollowingGolem, VillagerStateId.Hidden),

                (VillagerStateId.Hidden, VillagerStateId.Wandering),

                (VillagerStateId.Sacrifice, VillagerStateId.Dead)
            };

            return new EntityStateMachine<VillagerStateId>(VillagerStateId.Wandering, states, transitions);
        }

        // ── States ───────────────────────────────────────────────────────────

        private sealed class WanderingState : IEntityState
        {
            private readonly VillagerBehaviour _owner;

            public WanderingState(VillagerBehaviour owner)
            {
                _owner = owner;
            }

            public void Enter()
            {
                _owner.ResetWanderPause();
                // A random starting timer staggers villagers. With a pause of 4 and a timer of 3,
                // the first move comes 1 second after arrival.
                _owner._wanderTimer = UnityEngine.Random.Range(0f, _owner._wanderPauseDuration);
            }

            public void Tick()
            {
                if (!_owner.HasReachedDestination())
                {
                    return;
                }

                // The timer advances only while the villager stands at its destination.
                _owner._wanderTimer += Time.deltaTime;

                if (_owner._wanderTimer < _owner._wanderPauseDuration)
                {
                    return;
                }

                _owner._wanderTimer = 0f;
                _owner.ResetWanderPause();
                _owner.PickWanderDestination();
            }

            public void Exit()
            {
                // Clears the wander path so the next state starts from a standstill.
                _owner._agent.ResetPath();
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class FollowingGolemState : IEntityState
        {
            private readonly VillagerBehaviour _owner;

            public FollowingGolemState(VillagerBehaviour owner)
            {
                _owner = owner;
            }

            public void Enter()
            {
                _owner._agent.stoppingDistance = FollowDistance;
                _owner._highlight.SetPersistentHighlight(true);
                // Fires on every entry, including a re-entry when BeginFollow switches to another
                // golem.
                FollowStarted?.Invoke(_owner);
            }

            public void Tick()
            {
                // A destroyed golem compares equal to null under Unity's rules, so the villager
                // falls back to wandering and Exit clears the link.
                if (_owner._followGolem == null)
                {
                    _owner.TryRequestState(VillagerStateId.Wandering);
                    return;
                }

                // The golem supplies a per-follower point, and it is recomputed every frame.
                _owner.TrySetFollowDestination(_owner._followGolem.GetFollowDestination(_owner));
            }

            public void Exit()
            {
                _owner._highlight.SetPersistentHighlight(false);
                // Every exit path out of following drops the golem's registration.
                _owner._followGolem?.UnregisterFollower(_owner);
                _owner._followGolem = null;
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class HiddenState : IEntityState
        {
            private readonly VillagerBehaviour _owner;

            public HiddenState(VillagerBehaviour owner)
            {
                _owner = owner;
            }

            public void Enter()
            {
                _owner._agent.ResetPath();
                // The agent is disabled before deactivation; Exit re-enables it.
                _owner._agent.enabled = false;
                _owner._highlight.SetPersistentHighlight(false);
                _owner._followGolem?.UnregisterFollower(_owner);
                _owner._followGolem = null;
                // Deactivation stops Update, so this state's Tick never runs.
                _owner.gameObject.SetActive(false);
            }

            public void Tick()
            {
            }

            public void Exit()
            {
                _owner._agent.enabled = true;
                _owner._agent.Warp(_owner._hiddenExitPosition);
                _owner.ResetWanderPause();
                _owner._wanderTimer = 0f;
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class SacrificeState : IEntityState
        {
            private readonly VillagerBehaviour _owner;

            public SacrificeState(VillagerBehaviour owner)
            {
                _owner = owner;
            }

            public void Enter()
            {
                // Cleared on entry so CanExit refuses until the first Tick has run.
                _owner._ritualComplete = false;

                _owner._agent.ResetPath();
                _owner._followGolem?.UnregisterFollower(_owner);
                _owner._followGolem = null;
                _owner._highlight.SetPersistentHighlight(false);

                // Drops this villager from the selection if it was the selected target.
                PointClickServices.Instance?.Selection.ClearTargetIf(_owner);
            }

            public void Tick()
            {
                // The ritual completes on the first Tick after entry and moves straight on to
                // Dead.
                _owner._ritualComplete = true;
                _owner.TryRequestState(VillagerStateId.Dead);
            }

            public void Exit()
            {
            }

            public bool CanExit()
            {
                return _owner._ritualComplete;
            }
        }

        private sealed class DeadState : IEntityState
        {
            private readonly VillagerBehaviour _owner;

            public DeadState(VillagerBehaviour owner)
            {
                _owner = owner;
            }

            public void Enter()
            {
                VillagerAnimation anim = _owner.GetComponent<VillagerAnimation>();

                if (anim != null)
                {
                    // BeginDeath plays the animation and destroys the object after a delay;
                    // without the animation component, the object is destroyed at once.
                    anim.BeginDeath();
                }
                else
                {
                    Destroy(_owner.gameObject);
                }

                // If no villager is left available, fall back to starting the first wave
                // so the player is not stranded.
                WaveSystem.Current?.TryStartFirstWaveIfNoAvailableVillagers();
            }

            public void Tick()
            {
            }

            public void Exit()
            {
            }

            public bool CanExit()
            {
                // Dead is terminal: every later request is refused here, including re-entering
                // Dead.
                return false;
            }
        }
    }
}
