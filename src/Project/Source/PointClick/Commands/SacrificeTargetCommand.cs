/*
 * Passes a sacrifice target to the ISacrificeHandler found on the unit or its parents. CanExecute
 * needs both; Execute resolves them again and returns silently if either is missing.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands
{
    public sealed class SacrificeTargetCommand : ICommand
    {
        private readonly ISacrificeTarget _target;

        public SacrificeTargetCommand(ISacrificeTarget target)
        {
            _target = target;
        }

        public bool CanExecute(ICommandUnit unit)
        {
            return _target != null && ResolveHandler(unit) != null;
        }

        public void Execute(ICommandUnit unit)
        {
            ISacrificeHandler handler = ResolveHandler(unit);
            if (handler == null || _target == null)
                return;

            // Unlike MoveToRitualPoleCommand, no follower check gates this call.
            handler.Sacrifice(_target);
        }

        private static ISacrificeHandler ResolveHandler(ICommandUnit unit) =>
            unit.gameObject.GetComponentInParent<ISacrificeHandler>();
    }
}
