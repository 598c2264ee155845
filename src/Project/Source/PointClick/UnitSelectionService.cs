using UnityEngine;

namespace Project.Source.PointClick
{
    /// <summary>Tracks the unit currently picked for RTS read and command actions.</summary>
    public sealed class UnitSelectionService
    {
        private MonoBehaviour _highlightedTarget;
        private UnitHighlightBinding _targetHighlight;

        /// <summary>Command-capable unit that currently receives RTS commands.</summary>
        public SelectableUnit Selected { get; private set; }
        /// <summary>Invoked after the command-capable unit changes.</summary>
        public event System.Action<SelectableUnit> Changed;

        /// <summary>Creates a service and subscribes it to empty-click defaults.</summary>
        public UnitSelectionService(IntentDispatcher intents)
        {
            // Clicks that hit nothing clear both selections.
            intents.PrimaryFallback += OnEmptyClick;
        }

        /// <summary>Selects a command-capable unit and clears non-unit target/action selection.</summary>
        public void Select(SelectableUnit unit)
        {
            // Re-selecting the current unit fires no Changed event.
            if (Selected == unit)
                return;

            if (Selected != null)
                Selected.SetSelected(false);

            Selected = unit;
            if (Selected != null)
                Selected.SetSelected(true);

            // Fires after SetSelected, so listeners see the new unit already marked; passes null
            // when deselected.
            Changed?.Invoke(Selected);
        }

        /// <summary>Highlights any picked unit without changing the command-capable selection.</summary>
        public void SelectTarget(MonoBehaviour owner, UnitHighlightBinding highlight)
        {
            if (owner == null || highlight == null)
                return;

            // Re-picking the current target returns early, so its highlight is not switched off
            // and on again.
            if (_highlightedTarget == owner)
                return;

            // Only one target is ever lit, so the previous one is unlit first.
            ClearTargetHighlight();
            _highlightedTarget = owner;
            _targetHighlight = highlight;
            highlight.SetSelectionHighlight(true);
        }

        /// <summary>Picks a unit for command selection only when a selected unit exists to receive commands.</summary>
        public void SelectCommandTarget(MonoBehaviour owner, UnitHighlightBinding highlight)
        {
            // Targets are only picked while some unit can receive commands.
            if (Selected == null)
                return;

            SelectTarget(owner, highlight);
        }

        /// <summary>Clears command-capable and non-command unit highlight selection.</summary>
        public void Clear()
        {
            ClearCommandUnit();
            ClearTargetHighlight();
        }

        /// <summary>Clears only the highlighted unit owned by the given selectable.</summary>
        public void ClearTargetIf(MonoBehaviour owner)
        {
            // A stale owner must not clear a target picked after it, so only the matching one is
            // cleared.
            if (_highlightedTarget != owner)
                return;

            ClearTargetHighlight();
        }

        private void ClearCommandUnit()
        {
            if (Selected == null)
                return;

            Selected.SetSelected(false);
            Selected = null;
            // Fires only when a unit was actually selected.
            Changed?.Invoke(null);
        }

        private void ClearTargetHighlight()
        {
            _targetHighlight?.SetSelectionHighlight(false);
            _highlightedTarget = null;
            _targetHighlight = null;
        }

        private void OnEmptyClick(HitResult hit) => Clear();
    }
}
