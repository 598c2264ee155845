/*
 * Controls the golem through a state machine whose seven states move it to points, follow or
 * attack targets, defend during waves, and walk to villagers, a ritual pole or a breeding house.
 * Player orders arrive through the handler interfaces: each one stores its target in a field and
 * then requests a state. That state's Enter and Tick read the field and clear it on completion or
 * in Exit. WaveSystem events heal the golem and switch it into and out of Defending, while death
 * stops the golem and reports a loss. Villagers following the golem sit in an ordered list that
 * gives each one a slot in a formation behind it.
 */
using System.Collections.Generic;
using Project.Source.PointClick.Commands;
using Project.Source.PointClick.Targets;
using Project.Source.UnitsBehaviour.Villager;
using Project.Source.Tutorial;
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.UnitsBehaviour.Golem
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(HealthComponent))]
    public sealed class GolemBehaviour : MonoBehaviour, IMoveHandler, IApproachHandler, IEscortHandler, IMoveToRitualPoleHandler, IMoveToBreedingHouseHandler
    {
        /// <summary>
        /// Stopping distance for plain move orders; the NavMeshAgent must get this close to the
        /// point.
        /// </summary>
        private const float ArrivalThreshold = 0.25f;
        /// <summary>
        /// Stopping distance for villager, ritual and breeding-house targets, and the attack range
        /// used when there is no MeleeAttackComponent.
        /// </summary>
        private const float InteractionDistance = 1.5f;
        /// <summary>
        /// Distance behind the golem of the first formation row, widened to
        /// RitualFollowBackDistance while heading to a ritual pole.
        /// </summary>
        private const float FollowBackDistance = 2.5f;
        private const float RitualFollowBackDistance = 4f;
        /// <summary>
        /// Sideways gap of paired followers and the extra depth added for each further row;
        /// GetFollowDestination shows them in use.
        /// </summary>
        private const float FollowLateralSpacing = 1.4f;
        private const float FollowRowSpacing = 1.2f;

        /// <summary>
        /// A follower's index in this list picks its formation slot, so removing one shifts every
        /// follower after it forward.
        /// </summary>
        private readonly List<VillagerBehaviour> _followers = new List<VillagerBehaviour>();
        private NavMeshAgent _agent;
        private MeleeAttackComponent _meleeAttack;
        private HealthComponent _health;
        private Collider _collider;

        internal NavMeshAgent Agent => _agent;
        public IReadOnlyList<VillagerBehaviour> Followers => _followers;
        public bool HasFollower => _followers.Count > 0;
        public bool IsDefending => _fsm != null && _fsm.Current == GolemStateId.Defending;

        /// <summary>
        /// Built in Awake and ticked from Update. Only transitions listed in BuildStateMachine are
        /// taken.
        /// </summary>
        private EntityStateMachine<GolemStateId> _fsm;

        private Vector3 _moveDestination;
        private Transform _followTarget;
        private float _followStoppingDistance;
        private VillagerBehaviour _escortVillager;
        private ISacrificeTarget _ritualPole;
        private IBreedingHouseTarget _breedingHouse;
        private bool _defenseComplete;
        private Transform _defendTarget;

        /// <summary>
        /// Static and therefore shared by every golem. Listeners and the two requested flags
        /// survive scene changes until ResetSessionState clears them.
        /// </summary>
        public static event System.Action EscortStarted;
        public static event System.Action RitualStarted;
        public static event System.Action BreedingHouseStarted;
        public static bool RitualHasBeenRequested { get; private set; }
        public static bool BreedingHouseHasBeenRequested { get; private set; }

        /// <summary>
        /// Runs before the first scene loads, so static flags and subscribers from an earlier play
        /// in the editor do not carry over when domain reload is skipped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ResetSessionState()
        {
            RitualHasBeenRequested = false;
            BreedingHouseHasBeenRequested = false;
            EscortStarted = null;
            RitualStarted = null;
            BreedingHouseStarted = null;
        }

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            _meleeAttack = GetComponent<MeleeAttackComponent>();
            _health = GetComponent<HealthComponent>();
            // The state machine is built here so that commands issued from other components' Start
            // methods find it ready.
            _fsm = BuildStateMachine();
            _collider = GetComponent<Collider>();
            TutorialColliderRegistry.Register(TutorialColliderGroup.Golem, _collider);
        }

        private void Start()
        {
            // Wave events are hooked only if a WaveSystem exists at Start; without one, the golem
            // never heals per wave or enters Defending on its own.
            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveStarted += OnWaveStarted;
                WaveSystem.Current.PreparationStarted += OnPreparationStarted;
                WaveSystem.Current.AllWavesCompleted += OnAllWavesCompleted;
            }

            if (_health != null)
            {
                _health.OnDeath += HandleDeath;
            }
        }

        private void OnDestroy()
        {
            if (WaveSystem.Current != null)
            {
                WaveSystem.Current.WaveStarted -= OnWaveStarted;
                WaveSystem.Current.PreparationStarted -= OnPreparationStarted;
                WaveSystem.Current.AllWavesCompleted -= OnAllWavesCompleted;
            }
            if (_health != null)
            {
                _health.OnDeath -= HandleDeath;
            }

            // Mirrors the registration in Awake.
            TutorialColliderRegistry.Unregister(TutorialColliderGroup.Golem, _collider);
        }

        private void Update()
        {
            _fsm.Tick();
        }

        private void HandleDeath()
        {
            if (WaveSystem.Current != null)
            {
                // Unhooking the wave events keeps a later wave from healing the golem or
                // restarting defense after death.
                WaveSystem.Current.WaveStarted -= OnWaveStarted;
                WaveSystem.Current.PreparationStarted -= OnPreparationStarted;
                WaveSystem.Current.AllWavesCompleted -= OnAllWavesCompleted;
            }

            // The path is cleared while the agent is still enabled, then the agent is disabled so
            // it stops moving.
            _agent.ResetPath();
            _agent.enabled = false;

            if (_meleeAttack != null)
            {
                _meleeAttack.enabled = false;
            }

            // Disabling this component stops Update, so the state machine is no longer ticked.
            enabled = false;

            UnityEngine.Debug.Log("[GolemBehaviour] Golem has died.");

            GameDirector.Current?.Lose("The golem has fallen");
        }

        private void OnWaveStarted(int waveNumber)
        {
            if (_health != null)
            {
                // Heal is passed the full MaxHealth so that any missing health is restored before
                // the fight starts.
                _health.Heal(_health.MaxHealth);
                UnityEngine.Debug.Log(
                    $"[GolemBehaviour] Wave {waveNumber} started — " +
                    $"Golem fully healed to {_health.CurrentHealth}/{_health.MaxHealth} HP.");
            }

            BeginDefense();
        }

        private void OnPreparationStarted()
        {
            EndDefense();
        }

        private void OnAllWavesCompleted()
        {
            EndDefense();
        }

        /// <summary>
        /// Resets the defense bookkeeping first, then requests Defending. Every other state has a
        /// transition to Defending in the table.
        /// </summary>
        public void BeginDefense()
        {
            _defenseComplete = false;
            _defendTarget = null;
            TryRequestState(GolemStateId.Defending);
        }

        public void EndDefense()
        {
            // Only Defending is ended here, so a preparation or completion event leaves a golem
            // that is moving or escorting alone.
            if (!IsDefending)
            {
                return;
            }

            _defenseComplete = true;
            TryRequestState(GolemStateId.Idle);
        }

        public void MoveTo(Vector3 worldPoint)
        {
            // Any attack target is dropped, so a move order always breaks off combat.
            _meleeAttack?.ClearTarget();
            _moveDestination = worldPoint;
            // Moving to Moving is not in the transition table, so a new point while moving is
            // applied directly instead of through the state machine.
            if (_fsm.Current == GolemStateId.Moving)
            {
                ApplyMoveDestination();
                return;
            }

            _fsm.RequestState(GolemStateId.Moving);
        }

        public void Approach(Transform target, float stoppingDistance)
        {
            if (target == null)
            {
                return;
            }

            // An Enemy on the target or any ancestor makes this an attack. The stopping distance
            // is then replaced by the attack range, so the golem halts close enough to strike.
            if (target.GetComponentInParent<Enemy>() != null)
            {
                _meleeAttack?.SetTarget(target);
                stoppingDistance = GetAttackRange();
            }

            _followTarget = target;
            _followStoppingDistance = stoppingDistance;
            // Same reasoning as in MoveTo: the table has no Following to Following entry, so a
            // fresh target is applied directly. The three MoveTo states have no transition to
            // Following at all.
            if (_fsm.Current == GolemStateId.Following)
            {
                ApplyFollowTarget();
                return;
            }

            _fsm.RequestState(GolemStateId.Following);
        }

        public void EscortVillager(IEscortTarget target)
        {
            // Only a VillagerBehaviour can be escorted, because its EscortPoint and BeginFollow
            // are used by MoveToVillagerState.
            if (target is not VillagerBehaviour villager)
            {
                return;
            }

            if (WaveSystem.Current != null && !WaveSystem.Current.AllowsVillagerOrders)
            {
                return;
            }

            _meleeAttack?.ClearTarget();
            // Set before the request because MoveToVillagerState.Enter reads it. On refusal it is
            // cleared so no stale villager remains, and EscortStarted fires only on success.
            _escortVillager = villager;
            if (!_fsm.RequestState(GolemStateId.MoveToVillager))
            {
                _escortVillager = null;
                return;
            }

            EscortStarted?.Invoke();
        }

        public void MoveToRitualPole(ISacrificeTarget pole)
        {
            // A ritual order needs at least one follower already walking with the golem.
            if (pole == null || !HasFollower)
            {
                return;
            }

            if (WaveSystem.Current != null && !WaveSystem.Current.AllowsVillagerOrders)
            {
                return;
            }

            _meleeAttack?.ClearTarget();
            _ritualPole = pole;
            if (!_fsm.RequestState(GolemStateId.MoveToRitualPole))
            {
                _ritualPole = null;
                return;
            }

            // Stays true for the rest of the session once any golem starts a ritual, until
            // ResetSessionState runs again.
            RitualHasBeenRequested = true;
            RitualStarted?.Invoke();
        }

        public void MoveToBreedingHouse(IBreedingHouseTarget house)
        {
            // Unlike the ritual order, this is checked against IsDefending rather than
            // AllowsVillagerOrders.
            if (house == null || !HasFollower || IsDefending)
            {
                return;
            }

            // An inactive or disabled house component refuses the order; houses that are not a
            // Behaviour skip this check.
            if (house is Behaviour houseBehaviour && !houseBehaviour.isActiveAndEnabled)
            {
                return;
            }

            _meleeAttack?.ClearTarget();
            _breedingHouse = house;
            // As with the ritual order, a refused transition (from Following) leaves no stale
            // house, flag or event.
            if (!_fsm.RequestState(GolemStateId.MoveToBreedingHouse))
            {
                _breedingHouse = null;
                return;
            }

            BreedingHouseHasBeenRequested = true;
            BreedingHouseStarted?.Invoke();
        }

        internal void RegisterFollower(VillagerBehaviour villager)
        {
            // Null and repeated registrations are ignored, so each villager holds exactly one
            // slot.
            if (villager == null || _followers.Contains(villager))
            {
                return;
            }

            _followers.Add(villager);
        }

        internal void UnregisterFollower(VillagerBehaviour villager)
        {
            _followers.Remove(villager);
        }

        internal VillagerBehaviour[] GetFollowersSnapshot()
        {
            // Callers iterate over the copy, so a follower leaving the golem during the loop does
            // not change the list being walked.
            return _followers.ToArray();
        }

        internal Vector3 GetFollowDestination(VillagerBehaviour follower)
        {
            // A villager not in the list is sent to the golem's own position.
            var index = _followers.IndexOf(follower);
            if (index < 0)
            {
                return transform.position;
            }

            var rowDistance = _fsm.Current == GolemStateId.MoveToRitualPole
                ? RitualFollowBackDistance
                : FollowBackDistance;
            var rearDirection = GetPlanarBackDirection();
            var sideDirection = Vector3.Cross(Vector3.up, rearDirection);
            var lateralOffset = 0f;
            var rowOffset = 0f;
            // Slot layout: index 0 is straight behind at rowDistance. Indices 1 and 2 form row 1
            // at ±1.4 sideways with no extra depth, and indices 3 and 4 form row 2 at ±1.4 and 1.2
            // deeper. For example, index 3 gives rowIndex 2, lateral -1.4 and rowOffset 1.2, so it
            // sits 3.7 behind during normal following.
            if (index > 0)
            {
                var rowIndex = (index + 1) / 2;
                lateralOffset = index % 2 == 1 ? -FollowLateralSpacing : FollowLateralSpacing;
                rowOffset = (rowIndex - 1) * FollowRowSpacing;
            }

            var destination = transform.position
                + rearDirection * (rowDistance + rowOffset)
                + sideDirection * lateralOffset;
            // The slot is snapped to the nearest NavMesh point within 2 units. If none is found,
            // the follower falls back to the unsnapped point straight behind the golem.
            if (NavMesh.SamplePosition(destination, out var hit, 2f, NavMesh.AllAreas))
            {
                return hit.position;
            }

            return transform.position + rearDirection * rowDistance;
        }

        private Vector3 GetPlanarBackDirection()
        {
            // Flattened to the ground plane so a tilted golem still gives a level formation.
            var back = -transform.forward;
            back.y = 0f;
            // When forward points almost straight up or down, its flattened length is near zero,
            // so the negative right axis is used instead.
            if (back.sqrMagnitude < 0.001f)
            {
                back = -transform.right;
                back.y = 0f;
            }

            return back.normalized;
        }

        internal void ReleaseAllFollowers()
        {
            foreach (var follower in GetFollowersSnapshot())
            {
                follower?.ReleaseFromGolem();
            }
        }

        internal void ApplyMoveDestination()
        {
            // Plain moves use the tight ArrivalThreshold, overwriting whatever stopping distance a
            // previous state left behind.
            _agent.stoppingDistance = ArrivalThreshold;
            NavMeshAgentUtility.SetDestinationIfReady(_agent, _moveDestination);
        }

        internal void ApplyMoveToPoint(Vector3 point, float stoppingDistance)
        {
            var destination = point;

            // The point is replaced by a resolved NavMesh destination within 4 units when one is
            // found; otherwise the raw point is used.
            if (NavMeshAgentUtility.TryResolveDestination(point, out var resolved, 4f))
            {
                destination = resolved;
            }

            _agent.stoppingDistance = stoppingDistance;
            NavMeshAgentUtility.SetDestinationIfReady(_agent, destination);
        }

        internal void ApplyFollowTarget()
        {
            _agent.stoppingDistance = _followStoppingDistance;
            // Sends the agent to the target's current position, so it has to be called repeatedly
            // to track a moving target.
            NavMeshAgentUtility.SetDestinationIfReady(_agent, _followTarget.position);
        }

        internal bool TryRequestState(GolemStateId state)
        {
            return _fsm.RequestState(state);
        }

        internal bool HasReachedDestination()
        {
            // Off the NavMesh or while a path is still being computed, arrival is never reported,
            // which keeps states from finishing early.
            if (!_agent.isOnNavMesh || _agent.pathPending)
            {
                return false;
            }

            // With no path at all, for example after ResetPath or when already at the goal, the
            // golem counts as arrived.
            if (!_agent.hasPath)
            {
                return true;
            }

            if (_agent.remainingDistance > _agent.stoppingDistance)
            {
                return false;
            }

            // Inside the stopping distance, the golem must also be nearly still: a speed below
            // 0.1, since 0.1 squared is 0.01.
            return _agent.velocity.sqrMagnitude < 0.01f;
        }

        internal float GetAttackRange()
        {
            if (_meleeAttack == null)
            {
                return InteractionDistance;
            }

            return _meleeAttack.AttackRange;
        }

        internal Transform GetOrAcquireDefendTarget()
        {
            // Searches afresh on each call, so the defend target switches to whichever living
            // enemy is nearest this frame.
            _defendTarget = FindNearestMonsterTarget();
            return _defendTarget;
        }

        internal Transform FindNearestMonsterTarget()
        {
            Transform nearest = null;
            var nearestDistance = float.MaxValue;

            // Walks Enemy.All backwards and skips null entries, this golem itself, and enemies
            // with no HealthComponent or already dead. With the strict < test, the first match
            // found at equal distance wins.
            for (var i = Enemy.All.Count - 1; i >= 0; i--)
            {
                var enemy = Enemy.All[i];
                if (enemy == null || enemy.transform == transform)
                {
                    continue;
                }

                var health = enemy.GetComponent<HealthComponent>();
                if (health == null || health.IsDead)
                {
                    continue;
                }

                var distance = Vector3.Distance(transform.position, enemy.transform.position);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = enemy.transform;
                }
            }

            return nearest;
        }

        private EntityStateMachine<GolemStateId> BuildStateMachine()
        {
            // One state object per id. All of them share this behaviour's fields through their
            // owner reference.
            var states = new Dictionary<GolemStateId, IEntityState>
            {
                [GolemStateId.Idle] = new IdleState(this),
                [GolemStateId.Moving] = new MovingState(this),
                [GolemStateId.Following] = new FollowingState(this),
                [GolemStateId.Defending] = new DefendingState(this),
                [GolemStateId.MoveToVillager] = new MoveToVillagerState(this),
                [GolemStateId.MoveToRitualPole] = new MoveToRitualPoleState(this),
                [GolemStateId.MoveToBreedingHouse] = new MoveToBreedingHouseState(this)
            };

            // The three MoveTo states and Following cannot switch among themselves, and Defending
            // cannot reach any MoveTo state, so those orders are refused until the golem is Idle
            // or Moving. Every state can reach Idle, Moving and Defending, except Moving, which
            // cannot re-enter itself.
            var transitions = new (GolemStateId from, GolemStateId to)[]
            {
                (GolemStateId.Idle, GolemStateId.Moving),
                (GolemStateId.Idle, GolemStateId.Following),
                (GolemStateId.Idle, GolemStateId.Defending),
                (GolemStateId.Idle, GolemStateId.MoveToVillager),
                (GolemStateId.Idle, GolemStateId.MoveToRitualPole),
                (GolemStateId.Idle, GolemStateId.MoveToBreedingHouse),
                (GolemStateId.Moving, GolemStateId.Idle),
                (GolemStateId.Moving, GolemStateId.Following),
                (GolemStateId.Moving, GolemStateId.Defending),
                (GolemStateId.Moving, GolemStateId.MoveToVillager),
                (GolemStateId.Moving, GolemStateId.MoveToRitualPole),
                (GolemStateId.Moving, GolemStateId.MoveToBreedingHouse),
                (GolemStateId.Following, GolemStateId.Idle),
                (GolemStateId.Following, GolemStateId.Moving),
                (GolemStateId.Following, GolemStateId.Defending),
                (GolemStateId.Defending, GolemStateId.Idle),
                (GolemStateId.Defending, GolemStateId.Moving),
                (GolemStateId.Defending, GolemStateId.Following),
                (GolemStateId.MoveToVillager, GolemStateId.Idle),
                (GolemStateId.MoveToVillager, GolemStateId.Moving),
                (GolemStateId.MoveToVillager, GolemStateId.Defending),
                (GolemStateId.MoveToRitualPole, GolemStateId.Idle),
                (GolemStateId.MoveToRitualPole, GolemStateId.Moving),
                (GolemStateId.MoveToRitualPole, GolemStateId.Defending),
                (GolemStateId.MoveToBreedingHouse, GolemStateId.Idle),
                (GolemStateId.MoveToBreedingHouse, GolemStateId.Moving),
                (GolemStateId.MoveToBreedingHouse, GolemStateId.Defending)
            };

            // The golem starts in Idle.
            return new EntityStateMachine<GolemStateId>(GolemStateId.Idle, states, transitions);
        }

        private sealed class IdleState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public IdleState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                // Stops any path left over from the previous state.
                owner._agent.ResetPath();
            }

            public void Tick()
            {
            }

            public void Exit()
            {
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class MovingState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public MovingState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                owner.ApplyMoveDestination();
            }

            public void Tick()
            {
                if (owner.HasReachedDestination())
                {
                    owner.TryRequestState(GolemStateId.Idle);
                }
            }

            public void Exit()
            {
                // Clearing the path on exit means the next state starts from a standstill rather
                // than continuing toward the old point.
                owner._agent.ResetPath();
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class FollowingState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public FollowingState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                owner.ApplyFollowTarget();
            }

            public void Tick()
            {
                // A destroyed target compares equal to null under Unity's rules, which ends the
                // follow.
                if (owner._followTarget == null)
                {
                    owner.TryRequestState(GolemStateId.Idle);
                    return;
                }

                // Re-applied every tick so the destination tracks a moving target.
                owner.ApplyFollowTarget();
            }

            public void Exit()
            {
                // The follow target is cleared so a later Following entry cannot reuse an old
                // target without a new Approach.
                owner._followTarget = null;
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class DefendingState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public DefendingState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                // Entering defense cancels every pending order and releases all followers, so
                // nothing resumes when the wave ends.
                owner._defenseComplete = false;
                owner._defendTarget = null;
                owner._escortVillager = null;
                owner._ritualPole = null;
                owner._breedingHouse = null;
                owner._followTarget = null;
                owner._agent.ResetPath();
                owner.ReleaseAllFollowers();
            }

            public void Tick()
            {
                // Defense lasts only while the wave system is in its Wave phase; otherwise the
                // golem returns to Idle.
                if (WaveSystem.Current == null || WaveSystem.Current.Phase != WaveSystem.WavePhase.Wave)
                {
                    owner.TryRequestState(GolemStateId.Idle);
                    return;
                }

                var target = owner.GetOrAcquireDefendTarget();
                if (target == null)
                {
                    // With no living enemy, the golem stands still but stays in Defending until
                    // the phase changes.
                    owner._agent.ResetPath();
                    return;
                }

                // Chases the nearest enemy and stops at attack range.
                owner.ApplyMoveToPoint(target.position, owner.GetAttackRange());
            }

            public void Exit()
            {
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class MoveToVillagerState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public MoveToVillagerState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                if (owner._escortVillager == null)
                {
                    FinishEscortMovement();
                    return;
                }

                // Heads for the villager's escort point and stops 1.5 away from it.
                owner.ApplyMoveToPoint(owner._escortVillager.EscortPoint.position, InteractionDistance);
            }

            public void Tick()
            {
                var villager = owner._escortVillager;
                if (villager == null)
                {
                    FinishEscortMovement();
                    return;
                }

                // If villager orders become disallowed partway, the escort is dropped before
                // arrival.
                if (WaveSystem.Current != null && !WaveSystem.Current.AllowsVillagerOrders)
                {
                    owner._escortVillager = null;
                    FinishEscortMovement();
                    return;
                }

                // Re-applied every tick because the villager may be moving.
                owner.ApplyMoveToPoint(villager.EscortPoint.position, InteractionDistance);
                if (!owner.HasReachedDestination())
                {
                    return;
                }

                // On arrival, the villager is handed this golem to follow before the order is
                // cleared.
                villager.BeginFollow(owner);
                owner._escortVillager = null;
                FinishEscortMovement();
            }

            private void FinishEscortMovement()
            {
                // While a wave is running, the golem goes into defense instead of Idle.
                // BeginDefense is skipped when already Defending, which would otherwise reset the
                // defense fields.
                if (WaveSystem.Current != null
                    && WaveSystem.Current.Phase == WaveSystem.WavePhase.Wave)
                {
                    if (owner._fsm.Current != GolemStateId.Defending)
                    {
                        owner.BeginDefense();
                    }

                    return;
                }

                owner.TryRequestState(GolemStateId.Idle);
            }

            public void Exit()
            {
                owner._agent.ResetPath();
                // Clearing on exit also covers the case where another state interrupts the escort.
                owner._escortVillager = null;
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class MoveToRitualPoleState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public MoveToRitualPoleState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                // A missing pole or ritual point aborts the order straight away.
                if (owner._ritualPole?.RitualPoint == null)
                {
                    owner.TryRequestState(GolemStateId.Idle);
                    return;
                }

                owner.ApplyMoveToPoint(owner._ritualPole.RitualPoint.position, InteractionDistance);
            }

            public void Tick()
            {
                var pole = owner._ritualPole;
                if (pole?.RitualPoint == null)
                {
                    FinishRitualMovement();
                    return;
                }

                owner.ApplyMoveToPoint(pole.RitualPoint.position, InteractionDistance);
                if (!owner.HasReachedDestination())
                {
                    return;
                }

                // The ritual runs only when the pole is a SacrificeTarget; any other
                // ISacrificeTarget is simply reached and dropped.
                if (pole is SacrificeTarget sacrificeTarget)
                {
                    sacrificeTarget.TryPerformRitual(owner);
                }

                // The pole is cleared before the state change, so nothing can act on it again
                // after the ritual.
                owner._ritualPole = null;
                FinishRitualMovement();
            }

            private void FinishRitualMovement()
            {
                if (WaveSystem.Current != null
                    && WaveSystem.Current.Phase == WaveSystem.WavePhase.Wave)
                {
                    if (owner._fsm.Current != GolemStateId.Defending)
                    {
                        owner.BeginDefense();
                    }

                    return;
                }

                owner.TryRequestState(GolemStateId.Idle);
            }

            public void Exit()
            {
                owner._agent.ResetPath();
                owner._ritualPole = null;
            }

            public bool CanExit()
            {
                return true;
            }
        }

        private sealed class MoveToBreedingHouseState : IEntityState
        {
            private readonly GolemBehaviour owner;

            public MoveToBreedingHouseState(GolemBehaviour owner)
            {
                this.owner = owner;
            }

            public void Enter()
            {
                // A missing house or entry point aborts the order straight away.
                if (owner._breedingHouse?.EntryPoint == null)
                {
                    owner.TryRequestState(GolemStateId.Idle);
                    return;
                }

                owner.ApplyMoveToPoint(owner._breedingHouse.EntryPoint.position, InteractionDistance);
            }

            public void Tick()
            {
                var house = owner._breedingHouse;
                if (house?.EntryPoint == null)
                {
                    // Unlike the escort and ritual states, this state always returns to Idle and
                    // never switches into defense on its own.
                    owner.TryRequestState(GolemStateId.Idle);
                    return;
                }

                owner.ApplyMoveToPoint(house.EntryPoint.position, InteractionDistance);
                if (!owner.HasReachedDestination())
                {
                    return;
                }

                // Checks in at the house once the golem stands within InteractionDistance of the
                // entry point, then clears the order and returns to Idle.
                house.TryCheckIn(owner);
                owner._breedingHouse = null;
                owner.TryRequestState(GolemStateId.Idle);
            }

            public void Exit()
            {
                owner._agent.ResetPath();
                owner._breedingHouse = null;
            }

            public bool CanExit()
            {
                return true;
            }
        }
    }
}
