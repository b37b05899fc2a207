/*
 * Runs after DayNightManager.Start, only in scenes whose name begins with "Level_". It registers
 * the guidebook item, and then the master client builds one named spawner object that holds the
 * bundle prefab, placed under the crashed plane. The name check on the spawner object stops a
 * second Start in the same scene from adding another one.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace coopPlus;

/// <summary>
/// On DayNightManager.Start in a level scene, registers the coop guidebook and (on the master
/// client) creates a single-item spawner for it parented under the crashed plane.
/// </summary>
[HarmonyPatch(typeof(DayNightManager), "Start")]
internal static class Guidebook_Spawner_Patch
{
    private const string PrefabName     = "Guidebook_coop";
    private const string SpawnerName    = "Guidebook_coop_Spawner";

    // The spawner is parented under this object.
    private const string ParentObjectName = "crashed plane";

    [HarmonyPostfix]
    private static void Postfix()
    {
        var scene = SceneManager.GetActiveScene();
        if (string.IsNullOrEmpty(scene.name)) return;
        if (!scene.name.StartsWith("Level_", System.StringComparison.Ordinal)) return;

        // Registration runs on every client, before the master-client check, so each client's item
        // database contains the item.
        AssetLoader.EnsureGuidebookRegistered();

        // Skip if a spawner already exists.
        if (GameObject.Find(SpawnerName) != null) return;

        if (!AssetLoader.TryGetAsset<GameObject>(PrefabName, out var prefab)) return;
        // Rebinding happens on every level entry, before the master-client check, so every client
        // applies it.
        AssetLoader.RebindGuidebookMaterials(prefab);

        if (!PhotonNetwork.IsMasterClient) return;

        var obj = new GameObject(SpawnerName);

        obj.transform.position = new Vector3(19.9f, 7.0f, -365.0f);

        // Reparent under the named host.
        var crashedPlane = GameObject.Find(ParentObjectName);
        // worldPositionStays is true, so the world position set above is kept after reparenting.
        obj.transform.SetParent(crashedPlane.transform, true);

        var spawner = obj.AddComponent<SingleItemSpawner>();
        spawner.prefab = prefab;
        spawner.playersInRoomRequirement = 0;
        spawner.belowAscentRequirement = -1;
    }
}
