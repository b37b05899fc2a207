/* Feeding and huddling: Player 2's character here is this client's copy of another player. */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public static partial class Play
{
    /// <summary>Player 2 feeds the local player, then the local player feeds Player 2 (dizzy 0.40), who has a copy on their own client too.</summary>
    public static void Feed()
    {
        Character player = Enter();
        Character friend = Friend(new Vector3(1f, 0f, 0f));
        GameScene.SpawnItem(71, friend.transform.position).Hold(friend);
        GameUtils.instance.StartFeed(friend.photonView.ViewID, player.photonView.ViewID, 71, 0.5f);
        EngineLoop.Run(0.6f);
        Console.Write("Fed by Player 2 -> "); Report(player);

        Character friendsOwn = PhotonNetwork.Instantiate("Character", friend.transform.position, Quaternion.identity,
            friend.photonView.Owner, friend.photonView.Owner, friend.photonView.ViewID).GetComponent<Character>();
        foreach (Character c in new[] { friend, friendsOwn }) Set(c, "DizzinessTracker", "dizzinessValue", 0.4f);
        GameScene.SpawnItem(71, player.transform.position).Hold(player);
        GameUtils.instance.StartFeed(player.photonView.ViewID, friend.photonView.ViewID, 71, 0.5f);
        EngineLoop.Run(0.6f);
        Console.Write("Fed Player 2 -> "); Report(player);
        Console.Write("  on Player 2's own client: "); Report(friendsOwn);
        Console.Write("  this client's copy: "); Report(friend);
    }

    /// <summary>At night the cold local player stands 1 m from Player 2 for 3 s.</summary>
    public static void Huddle()
    {
        Character player = Enter();
        DayNightManager.instance.isDay = 0f;
        player.refs.afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Cold, 0.5f);
        Friend(new Vector3(1f, 0f, 0f));
        EngineLoop.Run(3f);
        Console.Write($"Cold 0.50 -> {player.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold):F2}; ");
        Report(player);
    }

    private static Character Friend(Vector3 position) => PhotonNetwork.Instantiate("Character", position, Quaternion.identity,
        new Player(2, "Player 2"), PhotonNetwork.LocalPlayer).GetComponent<Character>();
}
