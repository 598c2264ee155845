/*
 * Hands an escort target to the IEscortHandler found on the unit or its parents. CanExecute needs
 * both to be non-null, and Execute repeats the lookup, so a handler removed in between turns it
 * into a silent no-op.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands
{
    /// <summary>
    /// Команда сопровождения цели; выполняется юнитом с <see cref="IEscortHandler"/>.
    /// </summary>
    public sealed class EscortVillagerCommand : ICommand
    {
        private readonly IEscortTarget _target;

        public EscortVillagerCommand(IEscortTarget target)
        {
            _target = target;
        }

        public bool CanExecute(ICommandUnit unit)
        {
            return _target != null && ResolveHandler(unit) != null;
        }

        public void Execute(ICommandUnit unit)
        {
            IEscortHandler handler = ResolveHandler(unit);
            if (handler == null || _target == null)
                return;

            handler.EscortVillager(_target);
        }

        /// <summary>
        /// GetComponentInParent checks the unit's own GameObject first, then its ancestors.
        /// </summary>
        private static IEscortHandler ResolveHandler(ICommandUnit unit) =>
            unit.gameObject.GetComponentInParent<IEscortHandler>();
    }
}
