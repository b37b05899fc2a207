/* Job 8: fatigue and dizziness reach the other players, and another player can lower the owner's fatigue. */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public static partial class Play
{
    /// <summary>In a room, the local player sprints and slides at 14 m/s for 11 s while Player 2's client
    /// holds a copy of the character; then Player 2 asks the owner to lower its fatigue by 0.02.</summary>
    public static void Sync()
    {
        Character player = Enter();
        Character copy = PhotonNetwork.Instantiate("Character", Vector3.zero, Quaternion.identity,
            PhotonNetwork.LocalPlayer, new Player(2, "Player 2"), player.photonView.ViewID).GetComponent<Character>();
        player.input.movementInput = Vector2.up;
        player.data.isSprinting = true;
        for (int frame = 0; frame < 11 * 60; frame++)
        {
            foreach (Bodypart part in player.refs.ragdoll.partList)
                part.Rig.linearVelocity = Vector3.forward * 14f;
            EngineLoop.Step();
        }
        Report(player);
        ReportCopy(copy);

        copy.photonView.RPC("RPC_ReduceFatigue", copy.photonView.Owner, 0.02f);
        Console.WriteLine("Player 2 asks the owner to lower fatigue by 0.02:");
        Report(player);
        ReportCopy(copy);
    }

    private static void ReportCopy(Character copy) =>
        Console.WriteLine($"{copy.characterName} as seen on Player 2's client: fatigue {Read(copy, "FatigueTracker", "fatigueValue"):F4}, " +
            $"dizziness {Read(copy, "DizzinessTracker", "dizzinessValue"):F4}");
}
