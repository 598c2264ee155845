/*
 * Ids for the golem's seven states, from idle through the three move-to targets.
 */
namespace Project.Source.UnitsBehaviour.Golem {
    public enum GolemStateId {
        Idle,
        Moving,
        Following,
        Defending,
        MoveToVillager,
        MoveToRitualPole,
        MoveToBreedingHouse
    }
}
