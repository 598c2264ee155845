/*
 * Ids for the villager's five states, from wandering to dead.
 */
namespace Project.Source.UnitsBehaviour.Villager {
    public enum VillagerStateId {
        Wandering,
        FollowingGolem,
        Hidden,
        Sacrifice,
        Dead
    }
}
