/*
 * Serves Photon network instantiation from the bundle: a prefab id is first looked up as given,
 * then with the "0_Items/" prefix removed, and only when both lookups miss is the request passed
 * to Photon's DefaultPool. Bundle prefabs are cloned while inactive, and the source prefab's
 * active state is restored afterwards. Destruction always goes through the default pool.
 */
using Photon.Pun;
using UnityEngine;

namespace coopPlus;

/// <summary>
/// Photon prefab pool that returns the bundle's GameObject when the requested prefab id
/// matches a cached bundle asset (directly or after stripping the "0_Items/" prefix);
/// otherwise falls through to the default pool.
/// </summary>
internal sealed class BundleAwarePool : IPunPrefabPool
{
    /// <summary>
    /// Handles every id that is not in the bundle cache, and all destruction.
    /// </summary>
    private readonly DefaultPool _fallback = new DefaultPool();

    private const string ITEM_PREFIX = "0_Items/";

    public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
    {
        if (TryResolveBundleAsset(prefabId, out var prefab))
        {
            if (FatigueConsts.DebugMode) coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Resolved '{prefabId}' from bundle");
            return InstantiateInactive(prefab, position, rotation);
        }

        // Strip the prefix so direct keys still match for cache hits in either form.
        if (prefabId.StartsWith(ITEM_PREFIX, System.StringComparison.Ordinal))
        {
            // E.g. "0_Items/Guidebook_coop" becomes "Guidebook_coop" for the second lookup.
            var stripped = prefabId.Substring(ITEM_PREFIX.Length);
            if (TryResolveBundleAsset(stripped, out prefab))
            {
                if (FatigueConsts.DebugMode) coopPlusPlugin.Logger?.LogInfo($"[coopPlus/Guidebook] Resolved '{prefabId}' from bundle (stripped to '{stripped}')");
                return InstantiateInactive(prefab, position, rotation);
            }
        }

        // Both bundle lookups missed, so Photon's default loading handles the id.
        return _fallback.Instantiate(prefabId, position, rotation);
    }

    /// <summary>
    /// Temporarily deactivates the bundle prefab before Instantiate so the clone is created
    /// inactive. The original active state is restored in a finally block so the bundle prefab
    /// isn't permanently disabled (it is reused across spawns).
    /// </summary>
    private static GameObject InstantiateInactive(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        bool wasActive = prefab.activeSelf;
        if (wasActive) prefab.SetActive(false);
        try { return UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally { if (wasActive) prefab.SetActive(true); }
    }

    /// <summary>
    /// Typed lookup: a cached asset that is not a GameObject counts as a miss.
    /// </summary>
    private static bool TryResolveBundleAsset(string key, out GameObject prefab)
    {
        prefab = null;
        return AssetLoader.TryGetAsset(key, out prefab) && prefab != null;
    }

    public void Destroy(GameObject gameObject)
    {
        // Null objects are ignored instead of being passed to DefaultPool.
        if (gameObject == null) return;
        _fallback.Destroy(gameObject);
    }
}
