/*
 * The start. It plays the host and the player, and no more: the loader starts the plug-in from the
 * built coopPlus.dll, a Level_ scene with the game's objects is entered, the local player is spawned
 * and sprints a while, then rests. It prints the plug-in's log as it goes, the HUD's bars and what
 * the player ends with.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Photon.Pun;
using UnityEngine;

Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "coopPlus.dll"));

PhotonNetwork.InRoom = true;
GameScene.Enter("Level_1");
Character player = GameScene.SpawnPlayer(Vector3.zero);
EngineLoop.Step();

Console.WriteLine("The player sprints for 15 s, then rests for 5 s.");
player.input.movementInput = Vector2.up;
player.data.isSprinting = true;
EngineLoop.Run(15f);
player.data.isSprinting = false;
player.input.movementInput = Vector2.zero;
EngineLoop.Run(5f);

foreach (BarAffliction bar in GUIManager.instance.bar.afflictions.Where(b => b.name.EndsWith("CustomBar")))
    Console.WriteLine($"HUD bar {bar.name}: size {bar.size:F1}, shown {bar.gameObject.activeSelf}");
Console.WriteLine($"Fatigue {Read(player, "FatigueTracker", "fatigueValue"):F4}, " +
    $"dizziness {Read(player, "DizzinessTracker", "dizzinessValue"):F4}, " +
    $"stamina {player.data.currentStamina:F4} (+{player.data.extraStamina:F4} bonus)");

// The host does not know the plug-in's types; it reads the components it sees on the player.
static float Read(Character character, string component, string field)
{
    MonoBehaviour c = character.GetComponents<MonoBehaviour>().First(m => m.GetType().Name == component);
    return (float)c.GetType().GetField(field).GetValue(c);
}
