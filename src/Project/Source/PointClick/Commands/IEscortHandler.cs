/*
 * Contract for a unit that escorts a villager given as an escort target.
 */
using Project.Source.PointClick.Targets;

namespace Project.Source.PointClick.Commands {
    public interface IEscortHandler {
        void EscortVillager(IEscortTarget target);
    }
}
