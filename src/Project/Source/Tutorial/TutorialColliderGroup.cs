/*
 * Collider groups the tutorial refers to by kind: buildings, houses, totem, villagers, golem.
 */
namespace Project.Source.Tutorial {
    public enum TutorialColliderGroup {
        Buildings,
        BreedingHouses,
        SacrificeTotem,
        Villagers,
        Golem
    }
}
