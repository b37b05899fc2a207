/* Stand-in for a level of the game as the host loads it: the scene's objects (ground, crashed
   plane, camera, HUD, utilities, day/night cycle), the item database and the network prefabs of
   the items and the character. SpawnPlayer and SpawnItem are the host's means to put them in. */
using System;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zorro.Core;

public static class GameScene
{
    public const ushort RopeID = 130;
    public const ushort BlowgunID = 131;
    public const ushort SpeedTonicID = 141;

    private static readonly string[] Shaders = { "W/Peak_Standard", "W/Character", "W/Peak_Guidebook", "UI/Procedural UI Image", "SmokeParticle" };

    public static void Enter(string sceneName = "Level_1")
    {
        SceneManager.LoadScene(sceneName);
        foreach (string shader in Shaders) Shader.Load(shader);

        // Ground: a terrain box whose top is at y = 0.
        GameObject ground = new GameObject("Ground");
        ground.layer = HelperFunctions.TerrainLayer;
        ground.transform.position = new Vector3(0f, -5f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(2000f, 10f, 2000f);

        new GameObject("crashed plane").transform.position = new Vector3(20f, 0f, -360f);
        new GameObject("MainCamera", typeof(MainCamera)).transform.position = new Vector3(0f, 1.6f, 0f);
        new GameObject("GamefeelHandler", typeof(GamefeelHandler));
        new GameObject("GUIManager", typeof(RectTransform), typeof(GUIManager));
        new GameObject("EmoteWheel", typeof(EmoteWheel));
        new GameObject("GameUtils", typeof(GameUtils));

        // The item database is one asset for the whole game: loaded once, it keeps what is added to it.
        ItemDatabase db = SingletonAsset<ItemDatabase>.Instance ??= new ItemDatabase();

        GameObject cureAll = ItemPrefab(db, 24, "Cure-All", typeof(Action_ReduceUses));
        GameObject blastObject = new GameObject("AOE_CureAll");
        blastObject.transform.SetParent(cureAll.transform, false);
        AOE blast = blastObject.AddComponent<AOE>();
        blast.range = 6f;
        blast.statusType = CharacterAfflictions.STATUSTYPE.Poison;
        blast.statusAmount = -0.3f;

        ItemPrefab(db, 25, "Cursed Skull", typeof(ItemCooking), typeof(Action_ApplyMassAffliction))
            .GetComponent<Action_ApplyMassAffliction>().affliction = new Affliction_ClearAllStatus();
        ItemPrefab(db, 27, "Item 27");
        ItemPrefab(db, 43, "Faerie Lantern", typeof(Lantern), typeof(ItemCooking));
        ItemPrefab(db, 71, "Item 71");
        ItemPrefab(db, 81, "Medicinal Root");
        ItemPrefab(db, 101, "Item 101");
        ItemPrefab(db, 110, "Napberry");
        ItemPrefab(db, RopeID, "Anchor Rope", typeof(RopeTier));
        ItemPrefab(db, BlowgunID, "Blowgun", typeof(Action_RaycastDart));
        ItemPrefab(db, SpeedTonicID, "Speed Tonic", typeof(Action_ApplyAffliction))
            .GetComponent<Action_ApplyAffliction>().affliction = new Affliction_FasterBoi { totalTime = 10f };

        GameObject character = Prefab("Character", typeof(PhotonView), typeof(Character));
        DefaultPool.ResourceCache["Character"] = character;

        // Last: its Start runs on the next frame, once the level is in place.
        new GameObject("DayNightManager", typeof(DayNightManager));
    }

    public static Character SpawnPlayer(Vector3 position)
    {
        GameObject go = PhotonNetwork.Instantiate("Character", position, Quaternion.identity);
        return go != null ? go.GetComponent<Character>() : null;
    }

    public static Item SpawnItem(ushort itemID, Vector3 position)
    {
        Item prefab = SingletonAsset<ItemDatabase>.Instance.itemLookup[itemID];
        GameObject go = PhotonNetwork.Instantiate("0_Items/" + prefab.name, position, Quaternion.identity);
        return go != null ? go.GetComponent<Item>() : null;
    }

    // A prefab is an inactive object: nothing on it runs until a copy of it is activated.
    private static GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type component in components) go.AddComponent(component);
        return go;
    }

    private static GameObject ItemPrefab(ItemDatabase db, ushort itemID, string name, params Type[] parts)
    {
        GameObject go = Prefab(name, typeof(PhotonView));
        Item item = go.AddComponent<Item>();
        item.itemID = itemID;
        foreach (Type part in parts) go.AddComponent(part);
        db.itemLookup[itemID] = item;
        DefaultPool.ResourceCache["0_Items/" + name] = go;
        return go;
    }
}
