/*
 * Strengthens pal jumps in two steps linked by a map keyed on Photon view ID. A prefix on JumpRpc
 * records the time whenever the jump is flagged as a pal jump. A postfix on OnJump consumes that
 * record and, if it is no older than 0.3 s, pushes every ragdoll part upward. The record is
 * removed at the first OnJump check whether or not it was still fresh, so one mark boosts at most
 * one jump.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace coopPlus
{
    /// <summary>
    /// Marks a character whose jump was a pal jump so the following OnJump can boost it.
    /// </summary>
    [HarmonyPatch(typeof(CharacterMovement), "JumpRpc")]
    internal static class CharacterMovement_JumpRpc_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(CharacterMovement __instance, bool isPalJump)
        {
            // A normal jump leaves any earlier mark in place, so an OnJump within 0.3 s of a
            // pal-jump mark still consumes it.
            if (!isPalJump) return;
            var character = __instance.GetComponent<Character>();
            if (character == null) return;
            PalJumpTracker.MarkPending(character);
        }
    }

    /// <summary>
    /// Short-lived record of pending pal jumps, keyed by photon view ID.
    /// A pending mark is valid for 0.3 seconds.
    /// </summary>
    internal static class PalJumpTracker
    {
        private static readonly Dictionary<int, float> _pendingPalJumps
            = new Dictionary<int, float>();

        public static void MarkPending(Character character)
        {
            if (character == null || character.photonView == null) return;
            // A newer mark for the same view overwrites the older timestamp.
            _pendingPalJumps[character.photonView.ViewID] = Time.time;
        }

        public static bool ConsumeIfPending(Character character)
        {
            if (character == null || character.photonView == null) return false;
            int viewID = character.photonView.ViewID;
            if (!_pendingPalJumps.TryGetValue(viewID, out float markedAt)) return false;

            // The entry is removed before the age check, so an expired mark is discarded rather
            // than kept.
            _pendingPalJumps.Remove(viewID);
            // Example: marked at t=5.00, a check at 5.25 returns true, while one at 5.40 returns
            // false.
            return Time.time - markedAt <= 0.3f;
        }
    }

    /// <summary>
    /// Adds an upward push to every ragdoll part after a pal jump.
    /// </summary>
    [HarmonyPatch(typeof(Character), "OnJump")]
    internal static class Character_OnJump_Patch
    {
        /// <summary>
        /// Applied with ForceMode.Acceleration, so each part gets the same push regardless of its
        /// mass.
        /// </summary>
        private const float FRIEND_JUMP_FORCE = 1230f;

        [HarmonyPostfix]
        private static void Postfix(Character __instance)
        {
            if (!PalJumpTracker.ConsumeIfPending(__instance)) return;
            if (__instance.refs == null || __instance.refs.ragdoll == null) return;
            // Characters with ragdoll control at or below 0.01 get no push, though their mark was
            // already consumed above.
            if (__instance.data.currentRagdollControll <= 0.01f) return;

            foreach (var part in __instance.refs.ragdoll.partList)
            {
                if (part == null || part.Rig == null) continue;
                part.AddForce(Vector3.up * FRIEND_JUMP_FORCE, ForceMode.Acceleration);
            }
        }
    }
}
