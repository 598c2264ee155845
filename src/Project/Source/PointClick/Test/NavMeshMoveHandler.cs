/*
 * Carries out move and approach requests by setting a NavMeshAgent destination. The required agent
 * is cached in Awake.
 */
using Project.Source.PointClick.Commands;
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.PointClick.Test
{
    /// <summary>
    /// Пример движения через NavMeshAgent.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public sealed class NavMeshMoveHandler : MonoBehaviour, IMoveHandler, IApproachHandler
    {
        private NavMeshAgent _agent;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
        }

        public void MoveTo(Vector3 worldPoint)
        {
            _agent.SetDestination(worldPoint);
        }

        public void Approach(Transform target, float stoppingDistance)
        {
            // The stopping distance stays set on the agent, so later MoveTo calls also stop at the
            // last approach distance.
            _agent.stoppingDistance = stoppingDistance;
            _agent.SetDestination(target.position);
        }
    }
}
