/*
 * Holds up to MaxCapacity villagers taken from a golem's followers. Each time the bound WaveSystem
 * raises PreparationStarted or PreparationEnding, it breeds and then releases everyone inside.
 * TryCheckIn adds following villagers to the occupant list and hides them. ProcessBreeding prunes
 * destroyed occupants, spawns MaxOffspring villagers when the count reaches BreedingThreshold,
 * then ends hiding for each occupant at a scattered exit position. Wave subscription follows
 * OnEnable and OnDisable and is rebound whenever WaveSystem.Ready fires.
 */
using System.Collections.Generic;
using Project.Source.Core;
using Project.Source.EntitiesSpawner;
using Project.Source.Map;
using Project.Source.Tutorial;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.PointClick.Targets
{
    /// <summary>
    /// Дом размножения: до <see cref="MaxCapacity"/> крестьян, следующих за големом. Основное действие — выделение,
    /// дополнительное — выбор цели команды. Крестьяне прячутся внутри; при <see cref="WaveSystem.PreparationStarted"/>
    /// и при <see cref="WaveSystem.PreparationEnding"/>, если в доме не меньше двух, появляются 2 новых крестьянина,
    /// а все жители выходят из дома.
    /// </summary>
    public sealed class BreedingHouseTarget : MonoBehaviour, IPrimaryInteractable, IBreedingHouseTarget,
        ISecondaryInteractable
    {
        /// <summary>
        /// Raised with the number of villagers accepted in one TryCheckIn call, and only when that
        /// number is positive.
        /// </summary>
        public static event System.Action<int> VillagersCheckedIn;
        /// <summary>
        /// Becomes true on the first accepted check-in and stays true until ResetSessionState runs.
        /// </summary>
        public static bool AnyVillagerCheckedIn { get; private set; }

        /// <summary>
        /// Runs at subsystem registration so that each play session starts with the flag false and
        /// no leftover event subscribers, since static fields can outlive a session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetSessionState()
        {
            AnyVillagerCheckedIn = false;
            VillagersCheckedIn = null;
        }
        /// <summary>
        /// TryCheckIn stops taking followers once this many occupants are inside.
        /// </summary>
        public const int MaxCapacity = 2;

        /// <summary>
        /// Because MaxCapacity is also 2, breeding happens only when the house is full.
        /// </summary>
        private const int BreedingThreshold = 2;
        private const int MaxOffspring = 2;
        /// <summary>
        /// ExitScatterRadius spreads released positions around the anchor. SpawnSampleRadius limits
        /// the NavMesh search in ResolveExitPosition, while the wider OffspringSpawnSampleRadius is
        /// used when placing spawned villagers.
        /// </summary>
        private const float ExitScatterRadius = 1.5f;
        private const float SpawnSampleRadius = 4f;
        private const float OffspringSpawnSampleRadius = 20f;

        /// <summary>
        /// Distance from the exit point, along the outward direction, to the anchor that exit
        /// positions scatter around.
        /// </summary>
        [SerializeField]
        private float _spawnDistance = 3f;

        [SerializeField]
        private Transform _entryPoint;

        [SerializeField]
        private Transform _exitPoint;

        private UnitHighlightBinding _highlight;
        /// <summary>
        /// Entries are kept in check-in order. They can become destroyed objects, which
        /// PruneInvalidOccupants removes.
        /// </summary>
        private readonly List<VillagerBehaviour> _occupants = new List<VillagerBehaviour>();
        private Collider _collider;
        private WaveSystem _waves;
        /// <summary>
        /// Records whether handlers are attached to _waves, so unsubscribing is skipped when
        /// nothing was added.
        /// </summary>
        private bool _subscribedToWaves;

        public Transform EntryPoint => _entryPoint != null ? _entryPoint : transform;
        /// <summary>
        /// Falls back to the entry point, which itself falls back to this transform.
        /// </summary>
        public Transform ExitPoint => _exitPoint != null ? _exitPoint : EntryPoint;
        public int OccupantCount => _occupants.Count;

        private void Awake()
        {
            _highlight = new UnitHighlightBinding(transform);
            _collider = GetComponent<Collider>();
            // Registration happens in Awake and is undone in OnDestroy, so it spans the object's
            // lifetime rather than its enabled periods.
            TutorialColliderRegistry.Register(TutorialColliderGroup.BreedingHouses, _collider);
        }

        private void OnEnable()
        {
            // The Ready event covers a WaveSystem that appears after this enable; the direct call
            // covers one that already exists.
            WaveSystem.Ready += SubscribeToWaves;
            SubscribeToWaves();
        }

        private void OnDisable()
        {
            WaveSystem.Ready -= SubscribeToWaves;
            UnsubscribeFromWaves();
        }

        private void OnDestroy()
        {
            TutorialColliderRegistry.Unregister(TutorialColliderGroup.BreedingHouses, _collider);
            // Clears the selection if it still refers to this house, so the destroyed house does
            // not stay selected.
            PointClickServices.Instance?.Selection.ClearTargetIf(this);
        }

        public void OnPrimaryIntent(HitResult hit) =>
            PointClickServices.Instance?.Selection.SelectTarget(this, _highlight);

        public void OnSecondaryIntent(HitResult hit) =>
            PointClickServices.Instance?.Selection.SelectCommandTarget(this, _highlight);

        public void TryCheckIn(GolemBehaviour golem)
        {
            // An inactive house, or a missing golem, accepts nobody.
            if (!isActiveAndEnabled
                || golem == null)
            {
                return;
            }

            int accepted = 0;
            foreach (VillagerBehaviour villager in golem.GetFollowersSnapshot())
            {
                // Example: with one occupant already inside and three valid followers, only the
                // first is accepted before the cap ends the loop.
                if (_occupants.Count >= MaxCapacity)
                {
                    break;
                }

                // Villagers that are no longer following the golem are skipped.
                if (villager == null || !villager.IsFollowingGolem)
                {
                    continue;
                }

                if (TryAccept(villager))
                {
                    villager.BeginHidden();
                    accepted++;
                }
            }

            // Only an accepted check-in sets the static flag, fires the event and asks the wave
            // system whether the first wave can start.
            if (accepted > 0)
            {
                AnyVillagerCheckedIn = true;
                VillagersCheckedIn?.Invoke(accepted);
                WaveSystem.Current?.TryStartFirstWaveIfNoAvailableVillagers();
            }
        }

        private bool TryAccept(VillagerBehaviour villager)
        {
            if (villager == null || _occupants.Count >= MaxCapacity)
            {
                return false;
            }

            // Prevents the same villager from being counted twice toward capacity.
            if (_occupants.Contains(villager))
            {
                return false;
            }

            _occupants.Add(villager);
            return true;
        }

        /// <summary>
        /// Picks a random point within ExitScatterRadius around the anchor and snaps it to the
        /// NavMesh. If sampling fails, the unsnapped anchor is returned. Example: an exit 2 units
        /// east of the house centre with _spawnDistance 3 gives an anchor 5 units east, offset by
        /// up to 1.5 in any horizontal direction.
        /// </summary>
        private Vector3 ResolveExitPosition()
        {
            Vector3 outward = ResolveOutwardDirection();
            Vector3 anchor = ResolveSpawnAnchor(outward);
            // Crossing up with outward gives the horizontal perpendicular, so offset.x moves
            // sideways and offset.y moves farther out or back in.
            Vector3 tangent = Vector3.Cross(Vector3.up, outward).normalized;
            Vector2 offset = Random.insideUnitCircle * ExitScatterRadius;
            Vector3 desired = anchor
                + tangent * offset.x
                + outward * offset.y;

            if (NavMeshSpawnPosition.TryResolve(desired, out Vector3 sampled, SpawnSampleRadius))
            {
                return sampled;
            }

            return anchor;
        }

        private Vector3 ResolveSpawnAnchor(Vector3 outward)
        {
            return ExitPoint.position + outward * _spawnDistance;
        }

        private Vector3 ResolveOutwardDirection()
        {
            Vector3 outward = ExitPoint.position - transform.position;
            outward.y = 0f;
            // If the exit point lies within 0.1 horizontal units of the house centre (squared
            // magnitude 0.01), the direction is undefined, so the house's backward axis is used
            // instead.
            if (outward.sqrMagnitude < 0.01f)
            {
                outward = -transform.forward;
                outward.y = 0f;
            }

            return outward.normalized;
        }

        private void SubscribeToWaves()
        {
            if (WaveSystem.Current == null)
            {
                return;
            }

            // Already bound to the current instance; subscribing again would register the handlers
            // twice.
            if (_subscribedToWaves && ReferenceEquals(_waves, WaveSystem.Current))
            {
                return;
            }

            // Detaches from any previous WaveSystem before binding to the new one.
            UnsubscribeFromWaves();
            _waves = WaveSystem.Current;
            _waves.PreparationStarted += OnPreparationStarted;
            _waves.PreparationEnding += OnPreparationEnding;
            _subscribedToWaves = true;
        }

        private void UnsubscribeFromWaves()
        {
            if (!_subscribedToWaves)
            {
                return;
            }

            if (_waves != null)
            {
                _waves.PreparationStarted -= OnPreparationStarted;
                _waves.PreparationEnding -= OnPreparationEnding;
            }

            _waves = null;
            _subscribedToWaves = false;
        }

        /// <summary>
        /// Начало подготовки к волне: размножение и выпуск всех жителей дома.
        /// </summary>
        private void OnPreparationStarted()
        {
            ProcessBreeding(releaseOccupants: true);
        }

        /// <summary>
        /// Конец подготовки к волне: размножение и выпуск всех жителей дома.
        /// </summary>
        private void OnPreparationEnding()
        {
            ProcessBreeding(releaseOccupants: true);
        }

        /// <summary>
        /// Both wave handlers pass true, so after breeding, occupants are released whenever the
        /// house was not empty.
        /// </summary>
        private void ProcessBreeding(bool releaseOccupants)
        {
            PruneInvalidOccupants();

            // An empty house neither breeds nor logs.
            if (_occupants.Count == 0)
            {
                return;
            }

            // Example: two occupants meet the threshold and produce two new villagers; a single
            // occupant only triggers the log. In both cases the occupants are then released.
            int occupantCount = _occupants.Count;

            if (ShouldSpawnOffspring(occupantCount))
            {
                for (int i = 0; i < MaxOffspring; i++)
                {
                    SpawnOffspring();
                }
            }
            else if (occupantCount < BreedingThreshold)
            {
                Debug.Log($"[{nameof(BreedingHouseTarget)}] {name}: no offspring — need {BreedingThreshold} villagers in the same house (have {occupantCount}).", this);
            }

            if (releaseOccupants)
            {
                ReleaseAllOccupants();
            }
        }

        private static bool ShouldSpawnOffspring(int occupantCount) =>
            occupantCount >= BreedingThreshold;

        private void PruneInvalidOccupants()
        {
            for (int i = _occupants.Count - 1; i >= 0; i--)
            {
                if (_occupants[i] == null)
                {
                    _occupants.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Tries the exit area, then the entry point, then the village spawn, and stops at the
        /// first success. The exit position is random on each call.
        /// </summary>
        private void SpawnOffspring()
        {
            Vector3 exitPosition = ResolveExitPosition();
            Vector3 entryPosition = EntryPoint.position;
            // Relies on MapContext having captured the spawn points in its Awake.
            Vector3 villageSpawn = MapContext.VillagerSpawnPoint;

            if (TrySpawnVillagerAt(exitPosition))
            {
                return;
            }

            if (TrySpawnVillagerAt(entryPosition))
            {
                return;
            }

            if (TrySpawnVillagerAt(villageSpawn))
            {
                return;
            }

            Debug.LogWarning(
                $"[{nameof(BreedingHouseTarget)}] {name}: failed to spawn offspring near exit, entry, or village spawn.",
                this);
        }

        private bool TrySpawnVillagerAt(Vector3 desiredPosition)
        {
            if (!NavMeshSpawnPosition.TryResolve(desiredPosition, out Vector3 spawnPosition, OffspringSpawnSampleRadius))
            {
                return false;
            }

            GameObject instance = Game.SpawnAt("Villager", spawnPosition);
            // A null instance counts as a failure, so the next fallback position is tried.
            if (instance == null)
            {
                return false;
            }

            WarpToNavMesh(instance, spawnPosition);
            return true;
        }

        /// <summary>
        /// Re-samples the position. If that fails, an agent is warped to the given point unsampled;
        /// an object without a NavMeshAgent is left where it spawned.
        /// </summary>
        private static void WarpToNavMesh(GameObject instance, Vector3 desiredPosition)
        {
            NavMeshAgent agent = instance.GetComponent<NavMeshAgent>();
            if (agent == null || !NavMeshSpawnPosition.TryResolve(desiredPosition, out Vector3 warpPosition, OffspringSpawnSampleRadius))
            {
                if (agent != null)
                {
                    agent.Warp(desiredPosition);
                }

                return;
            }

            agent.Warp(warpPosition);
        }

        private void ReleaseAllOccupants()
        {
            // The list is emptied before any EndHidden call, so the house reads as empty while
            // occupants are being released.
            VillagerBehaviour[] occupants = _occupants.ToArray();
            _occupants.Clear();

            foreach (VillagerBehaviour occupant in occupants)
            {
                // Each occupant gets its own ResolveExitPosition call, so released villagers
                // scatter around the exit anchor.
                occupant?.EndHidden(ResolveExitPosition());
            }
        }
    }
}
