/*
 * Registers this object's colliders under one tutorial group in Awake and removes the same set on
 * destroy, so locking that group reaches them.
 */
using UnityEngine;

namespace Project.Source.Tutorial
{
    [DisallowMultipleComponent]
    public sealed class TutorialColliderGroupMember : MonoBehaviour
    {
        [SerializeField] TutorialColliderGroup _group;
        [Tooltip("ON: registers every collider in this object's hierarchy. OFF: only colliders on this exact GameObject.")]
        [SerializeField] bool _includeChildColliders = true;

        Collider[] _colliders;

        void Awake()
        {
            // The true argument includes inactive children; the array is kept so OnDestroy removes
            // exactly what Awake added.
            _colliders = _includeChildColliders
                ? GetComponentsInChildren<Collider>(true)
                : GetComponents<Collider>();

            TutorialColliderRegistry.Register(_group, _colliders);
        }

        void OnDestroy()
        {
            TutorialColliderRegistry.Unregister(_group, _colliders);
        }
    }
}
