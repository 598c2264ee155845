/*
 * Secondary-click breeding house exposing its entry point and a check-in call for a golem.
 */
using UnityEngine;

namespace Project.Source.PointClick.Targets {
    public interface IBreedingHouseTarget : ISecondaryInteractable {
        Transform EntryPoint { get; }
        void TryCheckIn(Source.UnitsBehaviour.Golem.GolemBehaviour golem);
    }
}
