using System;
using System.Collections.Generic;
using UnityEngine;

namespace Project.Source.UnitsBehaviour
{
    /// <summary>
    /// Generic, enum-keyed finite state machine. Transitions are declared up front so an
    /// undeclared jump is rejected instead of silently corrupting an entity's state.
    /// Reusable for any entity family that needs an explicit, guarded lifecycle.
    /// </summary>
    public sealed class EntityStateMachine<TState> where TState : struct, Enum
    {
        private readonly Dictionary<TState, IEntityState> _states;
        private readonly Dictionary<TState, HashSet<TState>> _allowed;

        private TState _currentId;
        private IEntityState _current;

        public TState Current => _currentId;

        public EntityStateMachine(
            TState initial,
            IReadOnlyDictionary<TState, IEntityState> states,
            IEnumerable<(TState From, TState To)> transitions)
        {
            // Copies the states, so later changes to the caller's dictionary do not affect the
            // machine.
            _states = new Dictionary<TState, IEntityState>(states);
            _allowed = new Dictionary<TState, HashSet<TState>>();

            foreach ((TState from, TState to) in transitions)
            {
                if (!_allowed.TryGetValue(from, out HashSet<TState> targets))
                {
                    targets = new HashSet<TState>();
                    _allowed[from] = targets;
                }

                // Duplicate transition pairs collapse in the set.
                targets.Add(to);
            }

            _currentId = initial;
            // Throws KeyNotFoundException if the initial state has no registered implementation.
            _current = _states[initial];
            _current.Enter();
        }

        /// <summary>
        /// Commits a transition if it is declared legal and the current state permits exiting.
        /// Requesting the state already held re-enters the current state.
        /// </summary>
        /// <returns>False when the current state refused to exit or the transition was not declared.</returns>
        public bool RequestState(TState next)
        {
            // CanExit is checked even for a same-state request, so a state that refuses to exit
            // also blocks its own re-entry.
            if (_current != null && !_current.CanExit())
            {
                return false;
            }

            bool transitioning = !EqualityComparer<TState>.Default.Equals(_currentId, next);

            if (transitioning)
            {
                // Only the current state's declared targets are accepted; a state with no outgoing
                // transitions accepts nothing but re-entry.
                if (!_allowed.TryGetValue(_currentId, out HashSet<TState> targets) || !targets.Contains(next))
                {
                    return false;
                }

                Debug.Log($"[EntityStateMachine] {_currentId} -> {next}");
                _current.Exit();
                _currentId = next;
                // Throws if the target is declared as a transition but has no registered state.
                _current = _states[next];
            }

            // Runs for both a real transition and a re-entry of the current state.
            _current.Enter();
            return true;
        }

        public void Tick()
        {
            _current?.Tick();
        }
    }
}
