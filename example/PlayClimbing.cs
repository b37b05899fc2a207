/* The player's acts on the wall: pulling a friend up, a pal jump, and quick re-grabs. */
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public static partial class Play
{
    /// <summary>A climber on the wall 5 m below the player; the player reaches down for 2 s as they look at each other.</summary>
    public static void FriendPull()
    {
        Character climber = Enter();
        Character helper = GameScene.SpawnPlayer(new Vector3(0f, 5f, 0f));
        EngineLoop.Step();
        climber.photonView.RPC("StartClimbRpc", RpcTarget.All, Vector3.zero, Vector3.back);
        (climber.data.lookValues, helper.data.lookValues, climber.input.movementInput) = (new Vector2(0f, 85f), new Vector2(0f, -85f), Vector2.up);
        helper.refs.grabbing.isReaching = true;
        EngineLoop.Run(2f);
        foreach (var (who, c) in new[] { ("climber", climber), ("helper", helper) })
            Console.WriteLine($"{who}: stamina {c.data.currentStamina:F4} (+{c.data.extraStamina:F4} bonus)");
    }

    /// <summary>A friend boosts the player into a pal jump; a second later the player jumps alone.</summary>
    public static void PalJump()
    {
        Character player = Enter();
        foreach (bool pal in new[] { true, false })
        {
            player.photonView.RPC("JumpRpc", RpcTarget.All, pal);
            Console.WriteLine((pal ? "pal jump" : "jump") + ": parts rise at " + string.Join(", ", player.refs.ragdoll.partList.Select(p => $"{p.name} {p.Rig.linearVelocity.y:F1} m/s")));
            EngineLoop.Run(1f);
        }
    }

    /// <summary>The player lets go of the wall and grabs it again 0.2 s later, five times; then is knocked off, grabs at once looking
    /// 30 degrees up, climbs 2 s and is knocked off again. Then the same in a fresh level with two re-grabs and the grab looking down.</summary>
    public static void ReGrab()
    {
        foreach (var (reGrabs, pitch) in new[] { (5, 30f), (2, -80f) })
        {
            Character player = Enter();
            Console.WriteLine($"climbing costs {player.refs.climbing.minStaminaUsage} to {player.refs.climbing.maxStaminaUsage} stamina a second");
            player.photonView.RPC("StartClimbRpc", RpcTarget.All, Vector3.zero, Vector3.back);
            for (int i = 0; i <= reGrabs; i++)
            {
                if (i < reGrabs) { player.input.usePrimaryWasReleased = true; EngineLoop.Run(0.2f); }
                else { player.photonView.RPC("StopClimbingRpc", RpcTarget.All, 0f); player.data.lookValues = new Vector2(0f, pitch); }
                player.photonView.RPC("StartClimbRpc", RpcTarget.All, Vector3.zero, Vector3.back);
                Report(player);
            }
            player.input.movementInput = Vector2.up;
            EngineLoop.Run(2f);
            float before = player.data.currentStamina;
            player.photonView.RPC("StopClimbingRpc", RpcTarget.All, 0f);
            Console.Write($"climbed 2 s, knocked off: refund {player.data.currentStamina - before:F4}; ");
            Report(player);
        }
    }
}
