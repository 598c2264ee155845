/*
 * Keeps a static map from tutorial group to its colliders and lock state, so the tutorial can
 * disable a whole group of colliders and later restore each one's enabled flag. Members may
 * register colliders at any time; Lock disables every registered collider and records its prior
 * enabled value, and a collider registered while its group is locked is disabled at once. Unlock
 * writes the recorded values back and forgets them. Register and Lock create groups lazily, and
 * groups are only dropped when statics reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Project.Source.Tutorial
{
    public static class TutorialColliderRegistry
    {
        sealed class GroupState
        {
            public readonly List<Collider> Colliders = new List<Collider>();
            /// <summary>
            /// Holds each collider's enabled value from before the lock; filled by LockCollider and
            /// emptied by Unlock.
            /// </summary>
            public readonly Dictionary<Collider, bool> PreviousEnabled = new Dictionary<Collider, bool>();
            public bool IsLocked;
        }

        static readonly Dictionary<TutorialColliderGroup, GroupState> _groups = new Dictionary<TutorialColliderGroup, GroupState>();

        /// <summary>
        /// Runs when play starts, even with domain reload disabled, so groups and locks from a
        /// previous play session don't carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            _groups.Clear();
        }

        public static void Register(TutorialColliderGroup group, Collider collider)
        {
            if (collider == null)
            {
                return;
            }

            GroupState state = GetOrCreateState(group);
            // Duplicates are ignored, so a collider registered twice is still locked and restored
            // only once.
            if (state.Colliders.Contains(collider))
            {
                return;
            }

            state.Colliders.Add(collider);

            if (state.IsLocked)
            {
                LockCollider(state, collider);
            }
        }

        public static void Register(TutorialColliderGroup group, IReadOnlyList<Collider> colliders)
        {
            if (colliders == null)
            {
                return;
            }

            for (int i = 0; i < colliders.Count; i++)
            {
                Register(group, colliders[i]);
            }
        }

        public static void Unregister(TutorialColliderGroup group, Collider collider)
        {
            if (collider == null || !_groups.TryGetValue(group, out GroupState state))
            {
                return;
            }

            state.Colliders.Remove(collider);
            // Removing the saved value too means Unlock will no longer touch this collider.
            state.PreviousEnabled.Remove(collider);
        }

        public static void Unregister(TutorialColliderGroup group, IReadOnlyList<Collider> colliders)
        {
            if (colliders == null)
            {
                return;
            }

            for (int i = 0; i < colliders.Count; i++)
            {
                Unregister(group, colliders[i]);
            }
        }

        public static void Lock(TutorialColliderGroup group)
        {
            GroupState state = GetOrCreateState(group);
            // A repeated Lock returns here, so the recorded values stay those from before the
            // first lock.
            if (state.IsLocked)
            {
                return;
            }

            state.IsLocked = true;
            for (int i = 0; i < state.Colliders.Count; i++)
            {
                LockCollider(state, state.Colliders[i]);
            }
        }

        public static void Unlock(TutorialColliderGroup group)
        {
            if (!_groups.TryGetValue(group, out GroupState state) || !state.IsLocked)
            {
                return;
            }

            state.IsLocked = false;
            foreach (KeyValuePair<Collider, bool> entry in state.PreviousEnabled)
            {
                // Skips colliders destroyed while locked, which Unity's overloaded equality treats
                // as null.
                if (entry.Key != null)
                {
                    entry.Key.enabled = entry.Value;
                }
            }
            state.PreviousEnabled.Clear();
        }

        public static void UnlockAll()
        {
            // Iterates a copy of the keys and unlocks each group in turn; Unlock skips groups that
            // are not locked.
            var groups = new List<TutorialColliderGroup>(_groups.Keys);
            for (int i = 0; i < groups.Count; i++)
            {
                Unlock(groups[i]);
            }
        }

        public static bool IsLocked(TutorialColliderGroup group)
        {
            return _groups.TryGetValue(group, out GroupState state) && state.IsLocked;
        }

        static void LockCollider(GroupState state, Collider collider)
        {
            if (collider == null)
            {
                return;
            }

            // Keeping the first recorded value stops a later pass over an already disabled
            // collider from saving false over its original state.
            if (!state.PreviousEnabled.ContainsKey(collider))
            {
                state.PreviousEnabled[collider] = collider.enabled;
            }
            collider.enabled = false;
        }

        static GroupState GetOrCreateState(TutorialColliderGroup group)
        {
            if (!_groups.TryGetValue(group, out GroupState state))
            {
                state = new GroupState();
                _groups[group] = state;
            }
            return state;
        }
    }
}
