/*
 * Copies the world positions of three scene spawn transforms into static properties during Awake,
 * so other code can read spawn points without a scene reference. Execution order -100 runs this
 * Awake before scripts with the default order.
 */
using UnityEngine;

namespace Project.Source.Map
{
    [DefaultExecutionOrder(-100)]
    public class MapContext: MonoBehaviour
    {
        [SerializeField] private Transform monsterSpawnPoint;
        [SerializeField] private Transform villagerSpawnPoint;
        [SerializeField] private Transform golemSpawnPoint;
        
        public static Vector3 MonsterSpawnPoint { get; private set; }
        public static Vector3 VillagerSpawnPoint { get; private set; }
        public static Vector3 GolemSpawnPoint { get; private set; }
        
        private void Awake()
        {
            // These are snapshots taken once; moving the transforms later does not update the
            // static values.
            MonsterSpawnPoint = monsterSpawnPoint.position;
            VillagerSpawnPoint = villagerSpawnPoint.position;
            GolemSpawnPoint = golemSpawnPoint.position;
        }
    }
}
