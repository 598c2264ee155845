using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.UnitsBehaviour
{
    /// <summary>
    /// Small guards around Unity <see cref="NavMeshAgent"/> calls so runtime warnings
    /// (disabled agent, not placed on a baked surface) do not spam during setup or brief
    /// inactive states.
    /// </summary>
    public static class NavMeshAgentUtility
    {
        /// <summary>
        /// World-unit search radius for finding a nearby NavMesh point.
        /// </summary>
        private const float DefaultSampleRadius = 4f;

        /// <summary>Warps the agent onto the nearest baked NavMesh when it is close enough.</summary>
        public static bool TryEnsureOnNavMesh(NavMeshAgent agent, float sampleRadius = DefaultSampleRadius)
        {
            // Both checks are kept: isActiveAndEnabled covers the hierarchy, enabled covers the
            // component itself.
            if (agent == null || !agent.isActiveAndEnabled || !agent.enabled)
            {
                return false;
            }

            if (agent.isOnNavMesh)
            {
                return true;
            }

            if (NavMesh.SamplePosition(agent.transform.position, out NavMeshHit hit, sampleRadius, NavMesh.AllAreas))
            {
                // Warp moves the agent directly and clears its path, unlike setting the transform
                // position.
                agent.Warp(hit.position);
            }

            // Reports the real result after the warp attempt rather than assuming it succeeded.
            return agent.isOnNavMesh;
        }

        /// <summary>
        /// Sets a destination only when the agent is active, enabled, and associated with NavMesh.
        /// Attempts a bounded warp first so newly spawned units recover without manual repositioning.
        /// </summary>
        public static void SetDestinationIfReady(NavMeshAgent agent, Vector3 destination)
        {
            if (agent == null || !agent.isActiveAndEnabled || !agent.enabled)
            {
                return;
            }

            if (!agent.isOnNavMesh)
            {
                TryEnsureOnNavMesh(agent);
            }

            if (agent.isOnNavMesh)
            {
                agent.SetDestination(destination);
            }
        }

        /// <summary>
        /// Finds a reachable destination near the requested point, or fails without moving callers
        /// when the NavMesh has no surface within the configured sample radius.
        /// </summary>
        public static bool TryResolveDestination(Vector3 desired, out Vector3 resolved, float sampleRadius = DefaultSampleRadius)
        {
            if (NavMesh.SamplePosition(desired, out NavMeshHit hit, sampleRadius, NavMesh.AllAreas))
            {
                resolved = hit.position;
                return true;
            }

            // On failure the output is the unmodified input, so callers must check the return
            // value before using it.
            resolved = desired;
            return false;
        }
    }
}
