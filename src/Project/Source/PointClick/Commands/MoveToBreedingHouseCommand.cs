/*
 * Sends a unit that has a follower to a breeding house through its IMoveToBreedingHouseHandler. It
 * refuses while the handler reports defending.
 */
using Project.Source.PointClick.Targets;
using UnityEngine;

namespace Project.Source.PointClick.Commands
{
    /// <summary>
    /// Won't break current defense (<see cref="IMoveToBreedingHouseHandler.IsDefending"/>).
    /// </summary>
    public sealed class MoveToBreedingHouseCommand : ICommand
    {
        private readonly IBreedingHouseTarget _target;

        public MoveToBreedingHouseCommand(IBreedingHouseTarget target)
        {
            _target = target;
        }

        public bool CanExecute(ICommandUnit unit)
        {
            IMoveToBreedingHouseHandler handler = ResolveHandler(unit);
            // Rejects the command when there is no target, no handler, no follower to deliver, or
            // the unit is defending. The handler is null-checked before its properties are read.
            if (_target == null
                || handler == null
                || !handler.HasFollower
                || handler.IsDefending)
            {
                return false;
            }

            // If the target is a Behaviour, an inactive or disabled house is refused. Targets that
            // are not Behaviours skip this check.
            if (_target is Behaviour { isActiveAndEnabled: false })
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Execute does not repeat the follower, defending or active checks, so those rules hold
        /// only when CanExecute is called first.
        /// </summary>
        public void Execute(ICommandUnit unit)
        {
            IMoveToBreedingHouseHandler handler = ResolveHandler(unit);
            if (handler == null || _target == null)
            {
                return;
            }

            handler.MoveToBreedingHouse(_target);
        }

        private static IMoveToBreedingHouseHandler ResolveHandler(ICommandUnit unit) =>
            unit.gameObject.GetComponentInParent<IMoveToBreedingHouseHandler>();
    }
}
