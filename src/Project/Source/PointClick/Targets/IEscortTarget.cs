/*
 * Secondary-click target giving the transform used as its escort point.
 */
using UnityEngine;

namespace Project.Source.PointClick.Targets {
    public interface IEscortTarget : ISecondaryInteractable {
        Transform EscortPoint { get; }
    }
}
