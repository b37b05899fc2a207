/* Guidebook, console and helpers: the master client enters Level_1, where the guidebook joins the
   game and is reopened; the player types the plug-in's console commands; a helper shakes the screen. */
using System;
using UnityEngine;
using Zorro.Core;
using Zorro.Core.CLI;

public static partial class Play
{
    /// <summary>Level_1 as master client: the guidebook is registered, spawned at the crashed plane, then reopened taller.</summary>
    public static void Guidebook()
    {
        Enter();
        EngineLoop.Step();
        var spawner = GameObject.Find("Guidebook_coop_Spawner").GetComponent<SingleItemSpawner>();
        var book = spawner.spawned.GetComponent<Guidebook>();
        ushort id = book.GetComponent<Item>().itemID;
        Console.WriteLine($"{spawner.name} under '{spawner.transform.parent.name}' at {spawner.transform.position} spawned '{book.name}' " +
            $"(active {book.gameObject.activeSelf}): item {id} = '{SingletonAsset<ItemDatabase>.Instance.itemLookup[id].name}', " +
            $"named '{LocalizedText.mainTable["NAME_COOP GUIDEBOOK"][0]}', covers drawn with " +
            book.transform.Find("Book/Guidebook/Covers").GetComponent<Renderer>().sharedMaterial.shader.name);
        book.renderTexture.Create();
        book.resolutionY = 1024;
        book.gameObject.SetActive(false);
        book.gameObject.SetActive(true);
        Console.WriteLine($"reopened: render texture {book.renderTexture.width}x{book.renderTexture.height}, created {book.renderTexture.IsCreated()}");
    }

    /// <summary>The player falls at 20 m/s for 4 s, types both console commands, and a helper shakes the screen.</summary>
    public static void ConsoleAndHelpers()
    {
        Character player = Enter();
        for (int frame = 0; frame < 240; frame++, EngineLoop.Step())
            foreach (Bodypart part in player.refs.ragdoll.partList) part.Rig.linearVelocity = Vector3.down * 20f;
        Report(player);
        DebugConsole.Run("ListAllItemsWithIDs");
        DebugConsole.Run("TestDizzinessReduction");
        Report(player);
        Type.GetType("coopPlus.CharacterFallHelper, coopPlus").GetMethod("TriggerScreenShake").Invoke(null, new object[] { 2f, 0.2f, 15f });
        Console.WriteLine($"screen shakes: {string.Join(", ", GamefeelHandler.instance.shakes.ConvertAll(s => $"{s.amount} for {s.duration} s"))}");
    }
}
