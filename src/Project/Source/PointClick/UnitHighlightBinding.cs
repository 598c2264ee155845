/*
 * Finds a unit's or building's highlight child objects by fixed names, disables their colliders,
 * and shows or hides them from two flags. The ground ring is visible when either the selection
 * flag or the persistent flag is set; the optional top marker follows only the persistent flag.
 * The constructor applies the initial state, so both start hidden.
 */
using Project.Source.Visual;
using UnityEngine;

namespace Project.Source.PointClick
{
    /// <summary>
    /// Визуальные highlight-объекты юнита или здания. Коллайдеры на них отключаются при создании привязки.
    /// <see cref="SetSelectionHighlight"/> / <see cref="SetPersistentHighlight"/> только показывают
    /// или скрывают визуал — коллайдеры не меняются.
    /// </summary>
    public sealed class UnitHighlightBinding
    {
        private readonly GameObject _groundRing;
        private readonly GameObject _topMarker;

        private bool _selectionActive;
        private bool _persistentActive;

        public UnitHighlightBinding(Transform root, bool includeTopMarker = false)
        {
            // The first of the four names found wins. Transform.Find with a plain name searches
            // only direct children.
            _groundRing = FindChild(root, "unit_selection_object")
                ?? FindChild(root, "golem_selected_object")
                ?? FindChild(root, "building_selection_object")
                ?? FindChild(root, "building_selected_object");

            if (includeTopMarker)
            {
                _topMarker = FindChild(root, "unit_selection_top_object");
                // Adds a BillboardToCamera only when a marker was found and does not already have
                // one.
                EnsureBillboard(_topMarker);
            }

            // Disables colliders on every matching direct child, including ones not chosen as the
            // ring or marker.
            DisableHighlightColliders(root);
            Refresh();
        }

        private static GameObject FindChild(Transform root, string name)
        {
            Transform child = root.Find(name);
            return child != null ? child.gameObject : null;
        }

        /// <summary>
        /// Must match the names searched for in the constructor, or matching children keep their
        /// colliders.
        /// </summary>
        private static bool IsHighlightObject(string name) =>
            name == "unit_selection_object"
            || name == "unit_selection_top_object"
            || name == "golem_selected_object"
            || name == "building_selection_object"
            || name == "building_selected_object";

        private static void DisableHighlightColliders(Transform root)
        {
            foreach (Transform child in root)
            {
                if (!IsHighlightObject(child.name))
                {
                    continue;
                }

                Collider[] colliders = child.GetComponents<Collider>();
                foreach (Collider col in colliders)
                {
                    col.enabled = false;
                }
            }
        }

        private static void EnsureBillboard(GameObject target)
        {
            if (target == null || target.GetComponent<BillboardToCamera>() != null)
            {
                return;
            }

            target.AddComponent<BillboardToCamera>();
        }

        public void SetSelectionHighlight(bool active)
        {
            _selectionActive = active;
            Refresh();
        }

        public void SetPersistentHighlight(bool active)
        {
            _persistentActive = active;
            Refresh();
        }

        /// <summary>
        /// Resets both flags, which hides the ring and the marker.
        /// </summary>
        public void ClearAll()
        {
            _selectionActive = false;
            _persistentActive = false;
            Refresh();
        }

        private void Refresh()
        {
            // Example: selection off and persistent on shows both the ring and the marker;
            // selection on and persistent off shows only the ring.
            bool primaryActive = _selectionActive || _persistentActive;

            if (_groundRing != null)
            {
                _groundRing.SetActive(primaryActive);
            }

            // Верхний маркер показывается только при закреплённом выделении.
            if (_topMarker != null)
            {
                _topMarker.SetActive(_persistentActive);
            }
        }
    }
}
