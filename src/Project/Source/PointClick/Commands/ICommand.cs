/*
 * Command that says whether a given unit can run it, and runs it.
 */
using UnityEngine;

namespace Project.Source.PointClick.Commands {
    public interface ICommand {
        bool CanExecute(ICommandUnit unit);
        void Execute(ICommandUnit unit);
    }
}
