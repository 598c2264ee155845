/*
 * Static facade that forwards every spawn call to the shared GameFactory held in Factory.
 */
using UnityEngine;

namespace Project.Source.Core {
    public static class Game {
        /// <summary>
        /// Public and not readonly, so it can be replaced; each helper reads it at call time.
        /// </summary>
        public static GameFactory Factory = new GameFactory();

        public static GameObject Spawn(string id) => Factory.Spawn(id);

        public static T Spawn<T>(string id) where T : Object => Factory.Spawn<T>(id);

        public static GameObject SpawnAt(string id, Vector3 position) => Factory.SpawnAt(id, position);

        public static GameObject SpawnAt(string id, Vector3 position, Quaternion rotation) => Factory.SpawnAt(id, position, rotation);
    }
}
