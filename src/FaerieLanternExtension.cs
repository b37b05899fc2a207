/*
 * Applies Faerie Lantern effects through two Harmony hooks that share the constants below and
 * recognise the lantern only by its item ID. When that item's cooking explosion runs, a prefix
 * lowers dizziness and fatigue for every character within 4.8 m. The amount is scaled linearly by
 * distance from the item. While such a lantern's light is active, a postfix on Lantern.Update
 * lowers the same values each frame for everyone within 7.2 m. It also eases exertion for the
 * character this client controls.
 */
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace coopPlus
{
    /// <summary>
    /// Constants and helpers for the Faerie Lantern extension.
    /// </summary>
    public static class FaerieLanternConsts
    {
        /// <summary>
        /// Both patches compare the item's ID against this value, and every other item passes
        /// through untouched.
        /// </summary>
        public const int ITEM_ID = 43;

        // Per-side scalars
        public const float EXPLOSION_RADIUS       = 4.8f;
        public const float EXPLOSION_RESTORE      = 0.25f;   // restore at center, linear falloff
        public const float DIZZINESS_HEAL_RATE    = 0.025f;  // per second
        public const float FATIGUE_HEAL_RATE      = 0.025f;  // per second
        public const float EFFECT_RADIUS          = 7.2f;
        public const float EXERTION_RELIEF_RATE   = 0.5f;    // per second (local only)

        /// <summary>
        /// Gates the explosion log line; when false, neither patch logs anything.
        /// </summary>
        public static bool DebugMode;

        /// <summary>
        /// Shifts the character's FatigueTracker value by amount, clamped to 0..1, and reports
        /// whether it really changed. It returns false for a null character, a zero amount or a
        /// missing tracker.
        /// </summary>
        public static bool AdjustFatigue(Character character, float amount)
        {
            if (character == null || amount == 0f) return false;
            var fc = character.GetComponent<FatigueTracker>();
            if (fc == null) return false;

            float before = fc.fatigueValue;
            float after  = Mathf.Clamp01(before + amount);
            // A change absorbed by the clamp counts as no change and leaves the field untouched,
            // such as lowering a value already at 0.
            if (Mathf.Approximately(before, after)) return false;

            fc.fatigueValue = after;
            return true;
        }
    }

    /// <summary>
    /// Hooks ItemCooking.CookingExplodeImpl for the Faerie Lantern: characters within
    /// the explosion radius get their dizziness and fatigue trackers adjusted with a
    /// linear falloff from the center.
    /// </summary>
    [HarmonyPatch(typeof(ItemCooking), nameof(ItemCooking.CookingExplodeImpl))]
    internal static class FaerieLantern_ItemCooking_Explode_Patch
    {
        /// <summary>
        /// As a prefix, this runs before the game's own explosion handling and uses the item's
        /// position at that moment.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(ItemCooking __instance)
        {
            // A missing item or any other ID exits without effect.
            var item = __instance.item;
            if (item == null || item.itemID != FaerieLanternConsts.ITEM_ID) return;

            // Adjust nearby trackers with linear falloff.
            Vector3 origin = __instance.transform.position;
            // Counts trackers that actually changed, so one character can add up to two.
            int adjusted = 0;

            foreach (var ch in Character.AllCharacters)
            {
                if (ch == null) continue;
                float dist = Vector3.Distance(origin, ch.Center);
                // Characters beyond the radius are skipped. One exactly on the edge passes but
                // gets zero falloff.
                if (dist > FaerieLanternConsts.EXPLOSION_RADIUS) continue;
                // Example: at 2.4 m, falloff is 1 - 2.4/4.8 = 0.5, so the adjustment is -0.25 *
                // 0.5 = -0.125 on both trackers.
                float falloff = 1f - dist / FaerieLanternConsts.EXPLOSION_RADIUS;
                float adjustment = -FaerieLanternConsts.EXPLOSION_RESTORE * falloff;
                // The boolean results only feed the debug count; a character lacking a tracker is
                // still handled for the other one.
                if (DizzinessConsts.AdjustDizziness(ch, adjustment)) adjusted++;
                if (FatigueConsts.AdjustFatigue(ch, adjustment)) adjusted++;
            }

            if (FaerieLanternConsts.DebugMode)
                DizzinessConsts.Logger?.LogInfo(
                    $"[coopPlus/FaerieLantern] Explosion adjusted {adjusted} tracker(s) within {FaerieLanternConsts.EXPLOSION_RADIUS}m");
        }
    }

    /// <summary>
    /// While the Faerie Lantern is lit, applies per-frame dizziness/fatigue relief to
    /// nearby characters, and exertion relief to the local character.
    /// </summary>
    [HarmonyPatch(typeof(Lantern), "Update")]
    internal static class FaerieLantern_Lantern_Update_Patch
    {
        /// <summary>True when the lantern's light object is active.</summary>
        private static bool IsLit(Lantern lantern)
        {
            // A lantern with no light object counts as unlit. activeSelf reads the light's own
            // flag, not whether its parents are active.
            return lantern.lanternLight != null && lantern.lanternLight.gameObject.activeSelf;
        }

        /// <summary>
        /// Runs after every Lantern.Update, once per lantern, so two lit lanterns near a character
        /// stack their relief.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Lantern __instance)
        {
            if (__instance.item == null || __instance.item.itemID != FaerieLanternConsts.ITEM_ID) return;
            if (!IsLit(__instance)) return;

            Vector3 origin = __instance.transform.position;
            // Rates are per second, and scaling by frame time keeps total relief independent of
            // frame rate.
            float dt = Time.deltaTime;
            // Example at 60 fps: dt is about 0.0167, giving about 0.00042 dizziness and fatigue
            // relief and 0.0083 exertion relief per frame.
            float dizzyPerFrame     = FaerieLanternConsts.DIZZINESS_HEAL_RATE * dt;
            float fatiguePerFrame   = FaerieLanternConsts.FATIGUE_HEAL_RATE * dt;
            float exertionPerFrame  = FaerieLanternConsts.EXERTION_RELIEF_RATE * dt;

            foreach (var ch in Character.AllCharacters)
            {
                if (ch == null) continue;
                if (Vector3.Distance(origin, ch.Center) > FaerieLanternConsts.EFFECT_RADIUS) continue;

                DizzinessConsts.AdjustDizziness(ch, -dizzyPerFrame);
                FatigueConsts.AdjustFatigue(ch, -fatiguePerFrame);

                // Exertion relief reaches only the character this client controls, through
                // TrackerCache rather than GetComponent.
                if (!ch.IsLocal) continue;
                var fc = TrackerCache.Fatigue(ch);
                if (fc != null) fc.AdjustExertion(-exertionPerFrame);
            }
        }
    }
}
