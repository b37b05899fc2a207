/*
 * The tests' host: the plug-in is started once per run, as the loader starts it, since its statics
 * and Harmony patches are process-wide; each test then enters a fresh Level_ scene of the
 * stand-ins' objects with the local player spawned in it.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace coopPlus.Tests
{
    public static class Host
    {
        private static readonly Lazy<BaseUnityPlugin> _plugin =
            new Lazy<BaseUnityPlugin>(() => Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "coopPlus.dll")).Single());

        public static BaseUnityPlugin Plugin => _plugin.Value;

        /// <summary>Another player in the room.</summary>
        public static readonly Player OtherPlayer = new Player(2, "Player 2");

        /// <summary>This client's copy of the other player's character.</summary>
        public static Character SpawnOther(Vector3 position) =>
            PhotonNetwork.Instantiate("Character", position, Quaternion.identity, OtherPlayer, PhotonNetwork.LocalPlayer).GetComponent<Character>();

        /// <summary>The other player's client's copy of a character here.</summary>
        public static Character CopyOnOtherClient(Character character) =>
            PhotonNetwork.Instantiate("Character", character.transform.position, Quaternion.identity,
                character.photonView.Owner, OtherPlayer, character.photonView.ViewID).GetComponent<Character>();

        /// <summary>A fresh level with the player's settings at their defaults; returns the local player.</summary>
        public static Character EnterLevel(string sceneName = "Level_1")
        {
            _ = Plugin;
            PhotonNetwork.InRoom = false;
            PhotonNetwork.MasterClient = PhotonNetwork.LocalPlayer;
            Ascents.etcDamageMultiplier = 1f;
            Ascents.climbStaminaMultiplier = 1f;
            GameScene.Enter(sceneName);
            Character player = GameScene.SpawnPlayer(Vector3.zero);
            EngineLoop.Step();
            return player;
        }
    }
}
