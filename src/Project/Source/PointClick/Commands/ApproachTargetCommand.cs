/*
 * Sends a unit toward a target's approach transform. The handler is looked up on the unit's
 * GameObject or its parents. CanExecute requires both a target and a handler, and Execute resolves
 * and checks them again before calling Approach.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands
{
    /// <summary>
    /// Подходит к точке подхода цели.
    /// </summary>
    public sealed class ApproachTargetCommand : ICommand
    {
        /// <summary>
        /// Passed as the stopping distance on every Approach call from this command.
        /// </summary>
        private const float DefaultStoppingDistance = 1.5f;

        private readonly IApproachTarget _target;

        public ApproachTargetCommand(IApproachTarget target)
        {
            _target = target;
        }

        public bool CanExecute(ICommandUnit unit)
        {
            return _target != null && ResolveHandler(unit) != null;
        }

        public void Execute(ICommandUnit unit)
        {
            IApproachHandler handler = ResolveHandler(unit);
            if (handler == null || _target == null)
                return;

            handler.Approach(_target.ApproachPoint, DefaultStoppingDistance);
        }

        private static IApproachHandler ResolveHandler(ICommandUnit unit) =>
            unit.gameObject.GetComponentInParent<IApproachHandler>();
    }
}
