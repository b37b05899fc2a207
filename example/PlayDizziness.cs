using System;
using Peak.Afflictions;
using UnityEngine;

public static partial class Play
{
    /// <summary>The local player slides down a steep slope at 12 m/s for 10 s (counting the falls), then stands still for 15 s.</summary>
    public static void Dizziness()
    {
        Character player = Enter();
        Console.Write($"stumbles {Slide(player, 12f, 10f)}, HUD bar size {Array.Find(GUIManager.instance.bar.afflictions, b => b.name == "DizzinessCustomBar").size:F1}; ");
        Report(player);
        EngineLoop.Run(15f); // at rest
        Report(player);
    }

    /// <summary>The player slides at 16 m/s for 8 s, then walks on, tries to jump and takes the chaos affliction, then takes it again while invincible.</summary>
    public static void DizzinessOnControl()
    {
        Character player = Enter();
        Slide(player, 16f, 8f);
        (player.input.movementInput, player.input.jumpWasPressed) = (Vector2.up, true);
        EngineLoop.Run(1f);
        Console.Write($"control {player.data.ragdollControlClamp:F2}, speed x{player.refs.movement.movementModifier:F2}, " +
            $"look {player.data.lookValues}, input {player.input.movementInput}, jumped {!player.data.isGrounded}; ");
        Report(player);
        player.refs.afflictions.AddAffliction(new Affliction_Chaos());
        Console.Write($"chaos: statuses {string.Join(" ", Array.ConvertAll(player.refs.afflictions.currentStatuses, s => s.ToString("F2")))}; ");
        Report(player);
        player.data.isInvincible = true;
        player.refs.afflictions.AddAffliction(new Affliction_Chaos());
        Console.Write("invincible, chaos again: "); Report(player);
    }

    private static int Slide(Character player, float speed, float seconds)
    {
        player.data.isSliding = true;
        player.refs.ragdoll.partList.ForEach(part => part.Rig.linearVelocity = new Vector3(0f, 0f, speed));
        int falls = 0;
        for (int frame = 0; frame < seconds * 60f; frame++)
        {
            bool down = player.data.fallSeconds > 0f;
            EngineLoop.Step();
            falls += !down && player.data.fallSeconds > 0f ? 1 : 0;
        }
        player.data.isSliding = false;
        return falls;
    }
}
