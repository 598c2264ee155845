using UnityEngine;

/// <summary>
/// Central prefab spawner. Resolves prefabs by id from a fixed path and instantiates them.
/// Add new prefabs under Resources/Prefabs/ and spawn with Spawn<T>("YourPrefabName").
/// </summary>
public class GameFactory
{
    /// <summary>
    /// Ids are resolved under a Resources folder, so prefabs must sit in Resources/Prefabs/.
    /// </summary>
    private const string PrefabBasePath = "Prefabs/";

    public GameObject Spawn(string id)
    {
        return Spawn<GameObject>(id);
    }

    public T Spawn<T>(string id) where T : Object
    {
        string path = PrefabBasePath + id;
        // Loads on every call with no cache of its own.
        T prefab = Resources.Load<T>(path);
        if (prefab == null)
        {
            Debug.LogError($"[GameFactory] Prefab not found: {id} (path: {path})");
            // A missing prefab is logged and null is returned, so callers must check for null.
            return null;
        }

        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// Instantiate a GameObject prefab at a given position and rotation.
    /// </summary>
    public GameObject SpawnAt(string id, Vector3 position)
    {
        return SpawnAt(id, position, Quaternion.identity);
    }

    public GameObject SpawnAt(string id, Vector3 position, Quaternion rotation)
    {
        string path = PrefabBasePath + id;
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogError($"[GameFactory] Prefab not found: {id} (path: {path})");
            return null;
        }

        return Object.Instantiate(prefab, position, rotation);
    }
}
