/*
 * Two postfixes tie the game's stamina calls to the tracker. After AddExtraStamina adds a positive
 * amount for a local, non-skeleton character, the running total is lowered through
 * OnExtraStaminaGained and fatigue drops by 0.182 × the amount. After a UseStamina call that
 * returns true, the amount used goes to OnStaminaUsed unless fatigue is disabled.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus;

[HarmonyPatch(typeof(Character), "AddExtraStamina")]
internal static class Character_AddExtraStamina_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Character __instance, float add)
    {
        if (!__instance.IsLocal) return;
        if (add <= 0) return;

        if (__instance.data.isSkeleton && !__instance.data.dead && !__instance.data.fullyPassedOut)
        {
            return;
        }

        FatigueTracker tracker = __instance.GetComponent<FatigueTracker>();
        if (tracker == null) return;

        tracker.OnExtraStaminaGained(add);

        // Example: +0.5 bonus stamina removes 0.091 fatigue, floored at 0.
        float fatigueReduction = add * FatigueConsts.EXTRA_STAMINA_FATIGUE_REDUCTION_RATIO;
        tracker.fatigueValue = Mathf.Max(0f, tracker.fatigueValue - fatigueReduction);

        if (FatigueConsts.DebugMode)
            FatigueConsts.Logger?.LogInfo($"[coopPlus/Fatigue] Bonus stamina: +{add:F3} → " +
                $"-{fatigueReduction:F3} fatigue, exertion window -{fatigueReduction:F3}");
    }
}




[HarmonyPatch(typeof(Character), nameof(Character.UseStamina))]
public static class Character_UseStamina_Patch
{
    [HarmonyPostfix]
    public static void Postfix(Character __instance, float usage, bool useBonusStamina, ref bool __result)
    {
        // A false __result means no stamina was spent, so no fatigue is added.
        if (!__result || usage <= 0) return;

        if (FatigueConsts.IsFatigueDisabled())
        {
            return;
        }

        var tracker = TrackerCache.Fatigue(__instance);
        if (tracker == null) return;
        tracker.OnStaminaUsed(usage);
    }
}
