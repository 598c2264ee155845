/*
 * Unit that commands act on; exposes its GameObject and Transform and accepts commands.
 */
using UnityEngine;

namespace Project.Source.PointClick.Commands {
    public interface ICommandUnit {
        GameObject gameObject { get; }
        Transform transform { get; }
        void Execute(ICommand command);
    }
}
