using UnityEngine;

namespace Project.Source.PointClick.Targets
{
    /// <summary>
    /// Цель подхода: точка подхода задаётся отдельным объектом, иначе используется сам объект.
    /// </summary>
    public sealed class ApproachTarget : MonoBehaviour, IApproachTarget, ISecondaryInteractable
    {
        [SerializeField]
        private Transform _approachPoint;

        /// <summary>
        /// Falls back to the object's own transform when no approach point is assigned.
        /// </summary>
        public Transform ApproachPoint =>
            _approachPoint != null ? _approachPoint : transform;

        /// <summary>
        /// Implements the secondary interface with no effect, so a secondary click here does
        /// nothing.
        /// </summary>
        public void OnSecondaryIntent(HitResult hit)
        {
        }
    }
}
