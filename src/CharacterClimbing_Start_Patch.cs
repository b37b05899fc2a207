/*
 * Runs after each CharacterClimbing.Start and writes fixed maximum and minimum stamina usage onto
 * that instance.
 */
using HarmonyLib;

namespace coopPlus
{
    // Sets the climbing stamina usage limits when a climber starts.
    [HarmonyPatch(typeof(CharacterClimbing), "Start")]
    internal static class CharacterClimbing_Start_Patch
    {
        private const float MAX_CLIMB_STAMINA_USAGE = 0.15f;
        private const float MIN_CLIMB_STAMINA_USAGE = 0.0025f;

        [HarmonyPostfix]
        private static void Postfix(CharacterClimbing __instance)
        {
            // As a postfix, these assignments replace anything Start itself wrote.
            __instance.maxStaminaUsage = MAX_CLIMB_STAMINA_USAGE;
            __instance.minStaminaUsage = MIN_CLIMB_STAMINA_USAGE;
        }
    }
}
