using Project.Source.PointClick.Commands;
using Project.Source.PointClick.Targets;
using UnityEngine;

namespace Project.Source.PointClick
{
    /// <summary>
    /// Click routing and unit selection for the session, and the orders a secondary click gives to
    /// the selected unit.
    /// </summary>
    public sealed class PointClickServices
    {
        /// <summary>
        /// Set by Register; stays null until then and is reset at the start of each play session.
        /// </summary>
        public static PointClickServices Instance { get; private set; }

        public IntentDispatcher Intents { get; }
        public UnitSelectionService Selection { get; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Instance = null;
        }

        public PointClickServices()
        {
            Intents = new IntentDispatcher();
            Selection = new UnitSelectionService(Intents);
            Intents.Secondary += OnSecondaryClick;
        }

        public static void Register(PointClickServices services)
        {
            Instance = services;
        }

        private void OnSecondaryClick(HitResult hit)
        {
            SelectableUnit unit = Selection.Selected;
            if (unit == null)
                return;

            // The unit checks CanExecute itself, so a refused order is simply dropped.
            unit.Execute(BuildCommand(hit));
        }

        /// <summary>
        /// Checked in this order; anything hit that is none of these targets counts as ground.
        /// </summary>
        private static ICommand BuildCommand(HitResult hit)
        {
            GameObject target = hit.Target;

            IEscortTarget villager = target.GetComponentInParent<IEscortTarget>();
            if (villager != null)
                return new EscortVillagerCommand(villager);

            IBreedingHouseTarget house = target.GetComponentInParent<IBreedingHouseTarget>();
            if (house != null)
                return new MoveToBreedingHouseCommand(house);

            ISacrificeTarget pole = target.GetComponentInParent<ISacrificeTarget>();
            if (pole != null)
                return new MoveToRitualPoleCommand(pole);

            IApproachTarget approach = target.GetComponentInParent<IApproachTarget>();
            if (approach != null)
                return new ApproachTargetCommand(approach);

            return new MoveCommand(hit.Point);
        }
    }
}
