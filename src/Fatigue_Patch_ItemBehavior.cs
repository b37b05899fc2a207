/*
 * Two hooks wipe fatigue and dizziness. After Action_ApplyMassAffliction tries to add its
 * affliction to the local character, an Affliction_ClearAllStatus also clears that character's
 * fatigue and dizziness. Before ItemCooking.CookingExplodeImpl runs for the item with itemID 25,
 * every character within 900 units has both cleared, and the running total is reset where a
 * tracker exists.
 */
using HarmonyLib;
using UnityEngine;

namespace coopPlus;

// Cursed Skull: clears all afflictions → also clears fatigue + dizziness.
[HarmonyPatch(typeof(Action_ApplyMassAffliction), "TryAddAfflictionToLocalCharacter")]
internal static class CursedSkull_Action_ApplyMassAffliction_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Action_ApplyMassAffliction __instance)
    {
        if (__instance.affliction is not Peak.Afflictions.Affliction_ClearAllStatus) return;
        Character localCharacter = Character.localCharacter;
        if (localCharacter == null) return;
        FatigueConsts.ClearFatigue(localCharacter);
        DizzinessConsts.ClearDizziness(localCharacter);
    }
}

// Cursed Skull explosion — clears all trackers within 900 units.
[HarmonyPatch(typeof(ItemCooking), "CookingExplodeImpl")]
internal static class CursedSkull_ItemCooking_Explode_Patch
{
    [HarmonyPrefix]
    private static void Prefix(ItemCooking __instance)
    {
        Item item = __instance.item;
        if (item == null || item.itemID != CursedSkullConsts.ITEM_ID) return;

        Vector3 pos = __instance.transform.position;
        int cleared = 0;
        // Loops over every character, local or remote, so this client clears its own copy of each
        // nearby tracker. cleared counts each successful clear, so one character can add 2.
        foreach (Character c in Character.AllCharacters)
        {
            if (c == null) continue;
            float dist = Vector3.Distance(pos, c.Center);
            if (dist > CursedSkullConsts.EXPLOSION_RADIUS) continue;
            if (FatigueConsts.ClearFatigue(c)) cleared++;
            if (DizzinessConsts.ClearDizziness(c)) cleared++;
            c.GetComponent<FatigueTracker>()?.ClearExertion();
        }

        if (CursedSkullConsts.DebugMode)
            FatigueConsts.Logger?.LogInfo($"[coopPlus/CursedSkull] Explosion cleared {cleared} tracker(s) within {CursedSkullConsts.EXPLOSION_RADIUS} units");
    }
}
