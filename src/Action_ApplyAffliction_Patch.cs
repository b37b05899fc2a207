/*
 * Before an item's apply-affliction action runs for the local character, this prefix reads the
 * action's character and affliction through reflection. It then passes an
 * Affliction_InfiniteStamina or Affliction_FasterBoi to
 * FatigueAfflictionHandler.OnAfflictionApplied. The FieldInfo lookups are cached in static fields
 * after they succeed. A failed lookup stays null, is retried on the next call, and that call
 * returns without effect.
 */
using HarmonyLib;
using System.Reflection;
using Peak.Afflictions;

namespace coopPlus;

[HarmonyPatch(typeof(Action_ApplyAffliction), "RunAction")]
internal static class Action_ApplyAffliction_Patch
{
    private static FieldInfo characterField;
    private static FieldInfo afflictionField;

    [HarmonyPrefix]
    private static void Prefix(Action_ApplyAffliction __instance)
    {
        // Get character via reflection
        if (characterField == null)
        {
            characterField = typeof(ItemActionBase).GetField("character",
                BindingFlags.NonPublic | BindingFlags.Instance);
        }

        // character is a non-public field of the base ItemActionBase, so it is looked up on that
        // type rather than on Action_ApplyAffliction.
        Character character = characterField?.GetValue(__instance) as Character;
        if (character == null || !character.IsLocal)
            return;

        // Get the affliction and check its type directly
        if (afflictionField == null)
        {
            afflictionField = typeof(Action_ApplyAffliction).GetField("affliction",
                BindingFlags.Public | BindingFlags.Instance);
        }

        var affliction = afflictionField?.GetValue(__instance) as Affliction;
        if (affliction == null)
            return;

        // Check if it's one of the afflictions you want to track
        if (affliction is Affliction_InfiniteStamina infiniteStamina)
        {
            FatigueAfflictionHandler.OnAfflictionApplied(character, infiniteStamina);
        }
        else if (affliction is Affliction_FasterBoi fasterBoi)
        {
            FatigueAfflictionHandler.OnAfflictionApplied(character, fasterBoi);
        }
    }
}
