// Stand-in for REPOLib's NetworkPrefabs: a small working replacement that keeps prefabs by id; a spawn
// instantiates the registered prefab in this one process.
using System.Collections.Generic;
using UnityEngine;

namespace REPOLib.Modules
{
    public static class NetworkPrefabs
    {
        private static readonly Dictionary<string, GameObject> prefabs = new();

        public static void RegisterNetworkPrefab(string prefabId, GameObject prefab) => prefabs[prefabId] = prefab;

        /// <summary>The registered prefab instantiated at that place; null for an unknown id.</summary>
        public static GameObject SpawnNetworkPrefab(string prefabId, Vector3 position, Quaternion rotation) =>
            prefabs.TryGetValue(prefabId, out GameObject prefab) ? Object.Instantiate(prefab, position, rotation) : null;
    }
}
