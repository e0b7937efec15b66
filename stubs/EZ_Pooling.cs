// Small replacement for the EZ_Pooling package: Spawn gives an active copy of the prefab.
using UnityEngine;

namespace EZ_Pooling {

public class EZ_PoolManager {
    public static EZ_PoolManager Instance = new EZ_PoolManager();
    public bool autoAddMissingPrefabPool;

    public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) {
        var g = prefab.gameObject.copy();
        g.transform.position = position;
        g.SetActive(true);
        return g.transform;
    }
}
}
