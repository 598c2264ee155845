/*
 * Contract for a unit that performs a sacrifice at a sacrifice target.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands {
    public interface ISacrificeHandler {
        void Sacrifice(ISacrificeTarget target);
    }
}
