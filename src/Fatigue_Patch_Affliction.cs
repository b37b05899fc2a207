/*
 * Hooks affliction lifecycle and the stamina bar. When an Affliction_InfiniteStamina or
 * Affliction_FasterBoi is applied to or removed from any character, it is reported to
 * FatigueAfflictionHandler after the game's own handling. For the single BarAffliction held in
 * FatigueBarInjector.injectedBar, ChangeAffliction sets a target size from fatigue, and
 * UpdateAffliction eases the drawn width toward it. Both skip the game's code for that bar and
 * leave all other bars untouched.
 */
using HarmonyLib;
using Peak.Afflictions;

namespace coopPlus;

[HarmonyPatch(typeof(Affliction), "OnApplied")]
internal static class Affliction_OnApplied_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Affliction __instance)
    {
        // __instance.character is the public property (not character2)
        if (__instance.character == null) return;

        // Check for the specific affliction types you care about
        if (__instance is Affliction_InfiniteStamina || __instance is Affliction_FasterBoi)
        {
            FatigueAfflictionHandler.OnAfflictionApplied(__instance.character, __instance);
        }
    }
}

[HarmonyPatch(typeof(Affliction), "OnRemoved")]
internal static class Affliction_OnRemoved_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Affliction __instance)
    {
        // __instance.character is the public property
        if (__instance.character == null) return;

        // Check for the specific affliction types
        if (__instance is Affliction_InfiniteStamina || __instance is Affliction_FasterBoi)
        {
            FatigueAfflictionHandler.OnAfflictionRemoved(__instance.character, __instance);
        }
    }
}

[HarmonyPatch(typeof(BarAffliction), "ChangeAffliction")]
internal static class BarAffliction_ChangeAffliction_Patch
{
    /// <summary>
    /// Size is the full bar width times fatigue: fatigue 0.25 on a 400-wide bar gives 100. Above
    /// 0.01 the segment is shown and widened to at least minAfflictionWidth; at or below 0.01 it is
    /// hidden. It reads Character.observedCharacter, so it shows the fatigue of whichever character
    /// is observed. With no observed character or no tracker, the original is still skipped and the
    /// bar keeps its last state.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(BarAffliction __instance, StaminaBar bar)
    {
        // Make sure this is our injected bar
        if (__instance != FatigueBarInjector.injectedBar)
        {
            return true; // Run original for other bars
        }

        Character localChar = Character.observedCharacter;
        if (localChar == null) return false;

        FatigueTracker fatigue = TrackerCache.Fatigue(localChar);
        if (fatigue == null) return false;

        // Use your fatigue value for the bar size
        float fillAmount = fatigue.fatigueValue;
        __instance.size = bar.fullBar.sizeDelta.x * fillAmount;

        if (fillAmount > 0.01f)
        {
            if (__instance.size < bar.minAfflictionWidth)
                __instance.size = bar.minAfflictionWidth;
            __instance.gameObject.SetActive(true);
        }
        else
        {
            __instance.gameObject.SetActive(false);
        }

        return false; // Skip original since we handled it
    }
}

[HarmonyPatch(typeof(BarAffliction), "UpdateAffliction")]
internal static class BarAffliction_UpdateAffliction_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(BarAffliction __instance, StaminaBar bar)
    {
        // Make sure this is our injected bar
        if (__instance != FatigueBarInjector.injectedBar)
        {
            return true; // Run original for other bars
        }

        // Just smoothly update width - fatigue changes continuously, not discrete steps
        __instance.width = UnityEngine.Mathf.Lerp(
            __instance.width,
            __instance.size,
            UnityEngine.Mathf.Min(UnityEngine.Time.deltaTime * 10f, 0.1f)
        );

        return false; // Skip original
    }
}
