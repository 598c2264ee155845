/*
 * Secondary-click target giving the transform a unit should approach.
 */
using UnityEngine;

namespace Project.Source.PointClick.Targets {
    public interface IApproachTarget : ISecondaryInteractable {
        Transform ApproachPoint { get; }
    }
}
