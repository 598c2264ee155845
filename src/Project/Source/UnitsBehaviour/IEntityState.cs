/*
 * Entity state with Enter, Tick and Exit hooks and a CanExit guard.
 */
namespace Project.Source.UnitsBehaviour {
    public interface IEntityState {
        void Enter();
        void Tick();
        void Exit();
        bool CanExit();
    }
}
