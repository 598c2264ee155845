/*
 * Shows a breeding house's occupant count as count/MaxCapacity on a canvas that is turned toward
 * the camera. Each LateUpdate first syncs visibility with whether the house component is active
 * and enabled. That sync toggles the canvas and, unless the tutorial locks breeding houses, the
 * interaction collider. Only while the house is available does it then face the canvas and refresh
 * the label. Both steps cache their last value and act only on a change; Awake forces them once.
 */
using Project.Source.PointClick.Targets;
using Project.Source.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Source.Visual
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BreedingHouseTarget))]
    public sealed class BreedingHouseOccupancyView : MonoBehaviour
    {
        [SerializeField] private Transform _canvasTransform;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Color _textColor = new Color(0.95f, 0.91f, 0.83f, 1f);
        [SerializeField] private Color _fullColor = new Color(0.95f, 0.72f, 0.45f, 1f);

        private BreedingHouseTarget _house;
        private Collider _interactionCollider;
        private Canvas _canvas;
        private Camera _camera;
        /// <summary>
        /// -1 can never equal a real count, so the first comparison always differs.
        /// </summary>
        private int _lastCount = -1;
        private bool _lastAvailable = true;

        private void Awake()
        {
            _house = GetComponent<BreedingHouseTarget>();
            _interactionCollider = GetComponent<Collider>();

            if (_canvasTransform != null)
            {
                _canvas = _canvasTransform.GetComponent<Canvas>();
            }

            // Forced so the collider and canvas match the house on the first frame whatever the
            // cached defaults are.
            ApplyAvailability(force: true);
            RefreshLabel(force: true);
        }

        private void LateUpdate()
        {
            ApplyAvailability(force: false);
            if (!IsHouseAvailable())
            {
                return;
            }

            FaceCamera();
            RefreshLabel(force: false);
        }

        private bool IsHouseAvailable()
        {
            return _house != null && _house.isActiveAndEnabled;
        }

        private void ApplyAvailability(bool force)
        {
            bool available = IsHouseAvailable();
            if (!force && available == _lastAvailable)
            {
                return;
            }

            _lastAvailable = available;

            // The tutorial may lock this group — do not fight that lock here.
            if (_interactionCollider != null &&
                !TutorialColliderRegistry.IsLocked(TutorialColliderGroup.BreedingHouses))
            {
                _interactionCollider.enabled = available;
            }

            if (_canvasTransform != null)
            {
                _canvasTransform.gameObject.SetActive(available);
            }
        }

        private void FaceCamera()
        {
            if (_canvasTransform == null)
            {
                return;
            }

            if (_camera == null)
            {
                // Camera.main is looked up lazily and cached, and the canvas is given the camera
                // once at that point.
                _camera = Camera.main;
                if (_camera == null)
                {
                    return;
                }

                if (_canvas != null)
                {
                    _canvas.worldCamera = _camera;
                }
            }

            Vector3 toCamera = _camera.transform.position - _canvasTransform.position;
            if (toCamera.sqrMagnitude < 0.0001f)
            {
                return;
            }

            // The canvas forward points away from the camera, which is the orientation in which
            // world-space UI text reads unmirrored.
            _canvasTransform.rotation = Quaternion.LookRotation(-toCamera.normalized, Vector3.up);
        }

        private void RefreshLabel(bool force)
        {
            if (_label == null || _house == null)
            {
                return;
            }

            int count = _house.OccupantCount;
            if (!force && count == _lastCount)
            {
                return;
            }

            _lastCount = count;
            // The label switches to the full colour once the house holds MaxCapacity occupants.
            _label.text = $"{count}/{BreedingHouseTarget.MaxCapacity}";
            _label.color = count >= BreedingHouseTarget.MaxCapacity ? _fullColor : _textColor;
        }
    }
}
