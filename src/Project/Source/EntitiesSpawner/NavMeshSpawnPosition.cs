/*
 * Spawns the golem and three villagers onto the navigation mesh when the bridge installs.
 * TryResolve snaps a wanted point to the nearest navmesh position within a radius. Villager points
 * are random offsets around the map's villager spawn point. Each prefab is spawned through Game at
 * its resolved point, and any NavMeshAgent on it is warped there.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.EntitiesSpawner {
    public static class NavMeshSpawnPosition {
        private const float DefaultSampleRadius = 15f;

        /// <summary>
        /// On failure, resolved is set to desired and false is returned, so callers must check the
        /// result.
        /// </summary>
        public static bool TryResolve(Vector3 desired, out Vector3 resolved, float maxDistance = DefaultSampleRadius) {
            if (NavMesh.SamplePosition(desired, out NavMeshHit hit, maxDistance, NavMesh.AllAreas)) {
                resolved = hit.position;
                return true;
            }
            resolved = desired;
            return false;
        }
    }

    [StoneBridge]
    public class VillageSpawnerBridge : IStoneBridge {
        private const float VillagerSpawnRadius = 10f;
        private const float NavMeshSampleRadius = 15f;
        public void Install() {
            SpawnNavMeshAgent("Golem", Map.MapContext.GolemSpawnPoint);
            SpawnVillagers();
        }

        private void SpawnVillagers() {
            int villagerCount = 3;
            for (int i = 0; i < villagerCount; i++) {
                SpawnNavMeshAgent("Villager", CalculateVillagerPoint());
            }
        }

        private static void SpawnNavMeshAgent(string prefabId, Vector3 desiredPosition) {
            // With no navmesh point within 15 units, the unit is skipped with a warning rather
            // than spawned off the mesh.
            if (!NavMeshSpawnPosition.TryResolve(desiredPosition, out Vector3 resolvedPosition, NavMeshSampleRadius)) {
                Debug.LogWarning($"[{nameof(VillageSpawnerBridge)}] NavMesh position not found for {prefabId} near {desiredPosition}");
                return;
            }

            GameObject instance = Core.Game.SpawnAt(prefabId, resolvedPosition);
            if (instance == null) {
                return;
            }

            // Warp puts the agent on the mesh at once; if the repeat sample fails, it still warps
            // to the resolved point.
            if (instance.TryGetComponent(out NavMeshAgent agent)) {
                if (NavMesh.SamplePosition(resolvedPosition, out NavMeshHit hit, NavMeshSampleRadius, NavMesh.AllAreas)) {
                    agent.Warp(hit.position);
                }
                else {
                    agent.Warp(resolvedPosition);
                }
            }
        }

        private static Vector3 CalculateVillagerPoint() {
            Vector3 basePoint = Map.MapContext.VillagerSpawnPoint;

            // Up to eight tries in a 10-unit disc at the base point's height; the first one that
            // resolves is used.
            for (int attempt = 0; attempt < 8; attempt++) {
                Vector2 offsetXZ = Random.insideUnitCircle * VillagerSpawnRadius;
                Vector3 desiredPoint = new(basePoint.x + offsetXZ.x, basePoint.y, basePoint.z + offsetXZ.y);
                if (NavMeshSpawnPosition.TryResolve(desiredPoint, out Vector3 resolved, NavMeshSampleRadius)) {
                    return resolved;
                }
            }

            // The result is ignored: on failure basePoint itself comes back, and SpawnNavMeshAgent
            // then skips it with a warning.
            NavMeshSpawnPosition.TryResolve(basePoint, out Vector3 fallback, NavMeshSampleRadius);
            return fallback;
        }
    }
}
