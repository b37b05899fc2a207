/*
 * The start. It plays the host and the player, and no more: the loader starts the plug-in from the
 * built coopPlus.dll, then each play (all of them, or those named on the command line) enters a
 * Level_ scene with the game's objects, spawns the local player and acts as a player would. The
 * plug-in's log is printed as it goes, and each play prints what the players end with.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Photon.Pun;

Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "coopPlus.dll"));
PhotonNetwork.InRoom = true;

foreach (MethodInfo play in typeof(Play).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
    .Where(m => args.Length == 0 || args.Contains(m.Name, StringComparer.OrdinalIgnoreCase)).OrderBy(m => m.Name))
{
    Console.WriteLine($"===== {play.Name} =====");
    play.Invoke(null, null);
}
