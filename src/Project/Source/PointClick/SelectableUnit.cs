using Project.Source.PointClick.Commands;
using UnityEngine;

namespace Project.Source.PointClick
{
    /// <summary>
    /// Makes a unit selectable by a primary click and lets it carry out the commands given to it.
    /// </summary>
    public sealed class SelectableUnit : MonoBehaviour, IPrimaryInteractable, ICommandUnit
    {
        private UnitHighlightBinding _highlight;

        public bool IsSelected { get; private set; }

        private void Awake()
        {
            _highlight = new UnitHighlightBinding(transform);
        }

        /// <summary>Called by <see cref="UnitSelectionService"/>, which owns the selection.</summary>
        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            _highlight.SetSelectionHighlight(selected);
        }

        public void OnPrimaryIntent(HitResult hit) =>
            PointClickServices.Instance?.Selection.Select(this);

        /// <summary>
        /// A command the unit cannot carry out right now is dropped rather than queued.
        /// </summary>
        public void Execute(ICommand command)
        {
            if (!command.CanExecute(this))
                return;

            command.Execute(this);
        }
    }
}
