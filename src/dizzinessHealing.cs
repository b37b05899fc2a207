/*
 * Reduces dizziness when an item is consumed. Four item IDs cut it at once by a fixed amount. One
 * other ID starts a 30-second coroutine that removes 0.75 in total, a frame at a time. Living
 * skeletons are skipped entirely. Every change goes through DizzinessConsts.AdjustDizziness, and
 * the gradual effect runs only for the local character, on the plugin instance's coroutine runner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace coopPlus
{
    internal static class DizzinessHealing
    {
        /// <summary>
        /// Membership in this set chooses the instant path, but the amounts come from
        /// GetInstantReduction. An ID added here without a matching case there reduces dizziness by
        /// 0.
        /// </summary>
        private static readonly HashSet<ushort> InstantItems = new HashSet<ushort>
        {
            CureAllConsts.ITEM_ID,
            71,
            101,
            27,
        };

        private const ushort MEDICINAL_ROOT_ITEM_ID = 81;

        // --------------------------
        // APPLY FROM INVENTORY ITEM
        // --------------------------
        public static void TryApply(Item item, Character target)
        {
            if (item == null || target == null || target.data == null) return;
            if (IsLivingSkeleton(target)) return;

            ushort id = item.itemID;

            // The root ID is checked first, so it takes the gradual path even if it is also listed
            // in InstantItems.
            if (id == MEDICINAL_ROOT_ITEM_ID)
            {
                ApplyMedicinalRootDot(target);
            }
            else if (InstantItems.Contains(id))
            {
                float reduction = GetInstantReduction(id);
                // A zero amount skips the adjustment, but the debug log still reports it.
                if (reduction > 0f)
                    DizzinessConsts.AdjustDizziness(target, -reduction);

                if (DizzinessConsts.DebugMode)
                    DizzinessConsts.Logger?.LogInfo($"[coopPlus/Dizziness] {item.name} (ID {id}) → " +
                                                    $"-{reduction:F3} dizziness on {target.characterName}");
            }
        }

        private static float GetInstantReduction(ushort itemID)
        {
            switch (itemID)
            {
                case CureAllConsts.ITEM_ID: return DizzinessConsts.CURE_ALL_REDUCTION;
                case 71:   return DizzinessConsts.SPORTS_DRINK_REDUCTION;
                case 101:  return DizzinessConsts.ALOE_VERA_REDUCTION;
                case 27:   return DizzinessConsts.ENERGY_DRINK_REDUCTION;
                default:   return 0f;
            }
        }

        // 75% dizziness reduction per item = 0.75 total per apply
        private static void ApplyMedicinalRootDot(Character target)
        {
            // Remote copies return before any coroutine starts, so only the owning client runs the
            // gradual reduction.
            if (!target.IsLocal) return;

            coopPlusPlugin.Instance.StartCoroutine(MedicinalRootRoutine(target));
            
            if (DizzinessConsts.DebugMode)
                DizzinessConsts.Logger?.LogInfo($"[coopPlus/Dizziness] MedicinalRoot DoT on {target.characterName} " +
                                                $"for {DizzinessConsts.MEDICINAL_ROOT_DURATION_SECONDS:F1}s");
        }

        private static IEnumerator MedicinalRootRoutine(Character target)
        {
            const float duration = DizzinessConsts.MEDICINAL_ROOT_DURATION_SECONDS;
            // The rate is 0.75 / 30 = 0.025 per second. Each frame removes rate times deltaTime,
            // so a 0.016 s frame removes 0.0004.
            float perSecond = DizzinessConsts.MEDICINAL_ROOT_TOTAL_REDUCTION / duration;     // ~0.025 per second
            float elapsed = 0f;

            // The last frame can carry elapsed past 30, so the total removed can exceed 0.75 by up
            // to one frame's share.
            while (elapsed < duration)
            {
                // Stops early if the character object is destroyed while the effect runs.
                if (target == null) yield break;

                float dt = Time.deltaTime;
                DizzinessConsts.AdjustDizziness(target, -perSecond * dt);

                elapsed += dt;
                yield return null;
            }
        }

        private static bool IsLivingSkeleton(Character c)
        {
            // Dead or fully passed-out skeletons are not excluded; only an active skeleton is.
            return c.data.isSkeleton && !c.data.dead && !c.data.fullyPassedOut;
        }
    }
}
