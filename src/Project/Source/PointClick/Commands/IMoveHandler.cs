/*
 * Contract for a unit that moves to a point in world space.
 */
using UnityEngine;

namespace Project.Source.PointClick.Commands {
    public interface IMoveHandler {
        void MoveTo(Vector3 worldPoint);
    }
}
