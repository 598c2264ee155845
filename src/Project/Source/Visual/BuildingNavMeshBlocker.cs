/*
 * Keeps a NavMeshObstacle on a building sized to a box collider, adding the obstacle if it is
 * missing, and turns it on or off through SetBlockNavigation. Settings are applied in Awake and on
 * every inspector edit.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Project.Source.Visual
{
    [DisallowMultipleComponent]
    public sealed class BuildingNavMeshBlocker : MonoBehaviour
    {
        [SerializeField] private bool _blockNavigation = true;
        [SerializeField] private bool _carveNavMesh = true;
        [SerializeField] private BoxCollider _shapeSource;

        private NavMeshObstacle _obstacle;

        private void Awake()
        {
            EnsureObstacle();
            ApplySettings();
        }

        private void OnValidate()
        {
            // Outside play mode, editing adds a missing obstacle; in play mode, Awake has already
            // done so.
            if (!Application.isPlaying)
            {
                EnsureObstacle();
            }

            ApplySettings();
        }

        public void SetBlockNavigation(bool blockNavigation)
        {
            _blockNavigation = blockNavigation;
            ApplySettings();
        }

        private void EnsureObstacle()
        {
            if (_obstacle == null)
            {
                _obstacle = GetComponent<NavMeshObstacle>();
            }

            if (_obstacle == null)
            {
                _obstacle = gameObject.AddComponent<NavMeshObstacle>();
            }
        }

        private void ApplySettings()
        {
            if (_obstacle == null)
            {
                return;
            }

            // An explicitly assigned box wins over this object's own BoxCollider; with neither,
            // the obstacle keeps its current shape.
            var sizeSource = _shapeSource != null ? _shapeSource : GetComponent<BoxCollider>();
            if (sizeSource != null)
            {
                _obstacle.shape = NavMeshObstacleShape.Box;
                _obstacle.center = sizeSource.center;
                _obstacle.size = sizeSource.size;
            }

            _obstacle.carving = _carveNavMesh;
            // The obstacle carves only while it is not moving.
            _obstacle.carveOnlyStationary = true;
            _obstacle.enabled = _blockNavigation;
        }
    }
}
