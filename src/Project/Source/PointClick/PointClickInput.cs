using Project.Source.Slideshow;
using UnityEngine;

namespace Project.Source.PointClick
{
    /// <summary>
    /// Turns mouse presses into hits under the cursor and hands them to the dispatcher.
    /// </summary>
    public sealed class PointClickInput : MonoBehaviour
    {
        /// <summary>Everything but Unity's built-in Ignore Raycast layer.</summary>
        [SerializeField]
        private LayerMask _raycastMask = ~(1 << 2);

        [SerializeField]
        private float _maxRayDistance = 500f;

        private IntentDispatcher _intents;

        public void Configure(IntentDispatcher intents)
        {
            _intents = intents;
        }

        private void Update()
        {
            // Nothing reaches the game while the intro slideshow holds it.
            if (_intents == null || SlideshowPresenter.IsBlocking)
                return;

            if (Input.GetMouseButtonDown(0))
                Click(MouseButtonType.Primary);

            if (Input.GetMouseButtonDown(1))
                Click(MouseButtonType.Secondary);
        }

        private void Click(MouseButtonType button)
        {
            Camera mainCamera = Camera.main;
            if (mainCamera == null)
                return;

            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            // Colliders the tutorial has locked are disabled, so the ray passes through them to
            // whatever lies behind.
            HitResult result = Physics.Raycast(ray, out RaycastHit hit, _maxRayDistance, _raycastMask,
                    QueryTriggerInteraction.Ignore)
                ? new HitResult(hit.collider.gameObject, hit.point)
                : default;

            _intents.Dispatch(button, result);
        }
    }
}
