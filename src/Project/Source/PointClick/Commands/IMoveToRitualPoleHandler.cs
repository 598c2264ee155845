/*
 * Unit that can go to a ritual pole and reports whether it has a follower.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands {
    public interface IMoveToRitualPoleHandler {
        bool HasFollower { get; }
        void MoveToRitualPole(ISacrificeTarget pole);
    }
}
