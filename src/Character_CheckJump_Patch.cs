/*
 * Blocks jumping above 0.7 dizziness by turning a true CheckJump result into false; it never
 * enables a jump the game refused.
 */
using HarmonyLib;
using UnityEngine;

namespace coopPlus
{
    [HarmonyPatch(typeof(Character), nameof(Character.CheckJump))]
    internal static class Character_CheckJump_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Character __instance, ref bool __result)
        {
            if (!__result)
                return;  // 已经是禁止，不玩了

            // Applies to any character that has a tracker, not only the local one.
            DizzinessTracker tracker = TrackerCache.Dizziness(__instance);
            if (tracker == null)
                return;

            // 眩晕值超过0.7时
            if (tracker.dizzinessValue > 0.7f)
            {
                __result = false;  // 禁止跳跃
            }
        }
    }
}
