/*
 * Stores a world destination and forwards it to the IMoveHandler found on the unit or its
 * ancestors. There is no target to validate, so only the handler lookup decides whether the
 * command runs.
 */
using UnityEngine;

namespace Project.Source.PointClick.Commands
{
    /// <summary>
    /// Движение к мировой точке на поверхности через <see cref="IMoveHandler"/>.
    /// </summary>
    public sealed class MoveCommand : ICommand
    {
        /// <summary>
        /// Vector3 is a value type, so the destination is fixed when the command is constructed.
        /// </summary>
        private readonly Vector3 _destination;

        public MoveCommand(Vector3 destination)
        {
            _destination = destination;
        }

        public bool CanExecute(ICommandUnit unit)
        {
            return ResolveHandler(unit) != null;
        }

        public void Execute(ICommandUnit unit)
        {
            IMoveHandler handler = ResolveHandler(unit);
            if (handler == null)
                return;

            handler.MoveTo(_destination);
        }

        private static IMoveHandler ResolveHandler(ICommandUnit unit) =>
            unit.gameObject.GetComponentInParent<IMoveHandler>();
    }
}
