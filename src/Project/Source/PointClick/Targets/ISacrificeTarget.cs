/*
 * Secondary-click target giving the transform of its ritual point.
 */
using UnityEngine;

namespace Project.Source.PointClick.Targets {
    public interface ISacrificeTarget : ISecondaryInteractable {
        Transform RitualPoint { get; }
    }
}
