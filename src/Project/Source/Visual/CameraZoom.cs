/*
 * Disables itself as soon as it is enabled and does nothing else.
 */
using UnityEngine;

namespace Project.Source.Visual
{
    public sealed class CameraZoom : MonoBehaviour
    {
        private void OnEnable()
        {
            enabled = false;
        }
    }
}
