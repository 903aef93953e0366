// Stand-in for REPOLib's network prefabs: a registry of prefabs by id, and a spawn that
// instantiates the registered prefab, as the host does for every player.
using System.Collections.Generic;
using UnityEngine;

namespace REPOLib.Modules
{
    public static class NetworkPrefabs
    {
        // Stand-in only: the registered prefabs by id.
        public static readonly Dictionary<string, GameObject> Registered = new();

        public static PrefabRef RegisterNetworkPrefab(string prefabId, GameObject prefab) =>
            Registered.TryAdd(prefabId, prefab) ? new PrefabRef { ResourcePath = prefabId } : null;

        public static bool HasNetworkPrefab(string prefabId) => Registered.ContainsKey(prefabId);

        public static GameObject SpawnNetworkPrefab(PrefabRef prefabRef, Vector3 position, Quaternion rotation) =>
            Registered.TryGetValue(prefabRef.ResourcePath, out var prefab) ? Object.Instantiate(prefab, position, rotation) : null;
    }
}
