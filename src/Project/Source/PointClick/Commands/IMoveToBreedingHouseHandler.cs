/*
 * Unit that can go to a breeding house and reports whether it has a follower or is defending.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands {
    public interface IMoveToBreedingHouseHandler {
        bool HasFollower { get; }
        bool IsDefending { get; }
        void MoveToBreedingHouse(IBreedingHouseTarget house);
    }
}
