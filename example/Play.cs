/*
 * The player's acts, one public method a play, and what the host reads back. The host does not
 * know the plug-in's types; it reads the components it sees on a player by name.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class Play
{
    /// <summary>The local player sprints for 15 s, then rests for 5 s.</summary>
    public static void Sprint()
    {
        Character player = Enter();
        player.input.movementInput = Vector2.up;
        player.data.isSprinting = true;
        EngineLoop.Run(15f);
        player.data.isSprinting = false;
        player.input.movementInput = Vector2.zero;
        EngineLoop.Run(5f);

        foreach (BarAffliction bar in GUIManager.instance.bar.afflictions.Where(b => b.name.EndsWith("CustomBar")))
            Console.WriteLine($"HUD bar {bar.name}: size {bar.size:F1}, drawn {((RectTransform)bar.transform).sizeDelta.x:F1}, shown {bar.gameObject.activeSelf}");
        Report(player);
    }

    /// <summary>Enters a fresh Level_1 and spawns the local player at the origin.</summary>
    private static Character Enter()
    {
        GameScene.Enter("Level_1");
        Character player = GameScene.SpawnPlayer(Vector3.zero);
        EngineLoop.Step();
        return player;
    }

    private static void Report(Character player) =>
        Console.WriteLine($"{player.characterName}: fatigue {Read(player, "FatigueTracker", "fatigueValue"):F4}, " +
            $"dizziness {Read(player, "DizzinessTracker", "dizzinessValue"):F4}, " +
            $"stamina {player.data.currentStamina:F4} (+{player.data.extraStamina:F4} bonus)");

    private static float Read(Character character, string component, string field)
    {
        MonoBehaviour c = character.GetComponents<MonoBehaviour>().First(m => m.GetType().Name == component);
        return (float)c.GetType().GetField(field).GetValue(c);
    }
}
