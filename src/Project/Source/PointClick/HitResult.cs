using UnityEngine;

namespace Project.Source.PointClick
{
    /// <summary>
    /// What a click hit. A click into empty space has no target, and its point means nothing.
    /// </summary>
    public readonly struct HitResult
    {
        /// <summary>
        /// The object owning the hit collider. Interactables may sit on one of its parents.
        /// </summary>
        public readonly GameObject Target;
        /// <summary>World point where the ray met the collider.</summary>
        public readonly Vector3 Point;

        public HitResult(GameObject target, Vector3 point)
        {
            Target = target;
            Point = point;
        }
    }
}
