/*
 * Sends a unit to the ritual pole through the IMoveToRitualPoleHandler on it or its parents. The
 * command is allowed only while the handler reports a follower.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands
{
    /// <summary>
    /// Follower walks to the ritual pole.
    /// </summary>
    public sealed class MoveToRitualPoleCommand : ICommand
    {
        private readonly ISacrificeTarget _target;

        public MoveToRitualPoleCommand(ISacrificeTarget target)
        {
            _target = target;
        }

        public bool CanExecute(ICommandUnit unit)
        {
            IMoveToRitualPoleHandler handler = ResolveHandler(unit);
            // Short-circuit evaluation ensures HasFollower is read only after the handler is known
            // to be non-null.
            return _target != null
                && handler != null
                && handler.HasFollower;
        }

        /// <summary>
        /// Execute checks only the handler and the target, so the follower requirement applies only
        /// when CanExecute runs first.
        /// </summary>
        public void Execute(ICommandUnit unit)
        {
            IMoveToRitualPoleHandler handler = ResolveHandler(unit);
            if (handler == null || _target == null)
            {
                return;
            }

            handler.MoveToRitualPole(_target);
        }

        private static IMoveToRitualPoleHandler ResolveHandler(ICommandUnit unit) =>
            unit.gameObject.GetComponentInParent<IMoveToRitualPoleHandler>();
    }
}
