/*
 * Contract for a unit that approaches a target and stops within a distance.
 */
using UnityEngine;

namespace Project.Source.PointClick.Commands {
    public interface IApproachHandler {
        void Approach(Transform target, float stoppingDistance);
    }
}
