/*
 * Each LateUpdate turns this object so its local up axis points at the camera, using the inspector
 * camera or Camera.main and retrying every frame until one is found.
 */
using UnityEngine;

namespace Project.Source.Visual
{
    public sealed class BillboardToCamera : MonoBehaviour
    {
        [SerializeField] private Camera _camera;

        private void Awake()
        {
            ResolveCamera();
        }

        private void LateUpdate()
        {
            if (_camera == null)
            {
                ResolveCamera();
                if (_camera == null)
                {
                    return;
                }
            }

            Vector3 direction = _camera.transform.position - transform.position;
            // Skipped when the camera sits on the object, where the direction cannot be normalized
            // meaningfully.
            if (direction.sqrMagnitude < 0.0001f)
            {
                return;
            }

            // FromToRotation maps the up axis, not forward, onto the camera direction.
            transform.rotation = Quaternion.FromToRotation(Vector3.up, direction.normalized);
        }

        private void ResolveCamera()
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }
        }
    }
}
