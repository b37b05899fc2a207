/*
 * Reworks the chaos affliction for the local player only. The prefix clears fatigue and dizziness
 * before the original OnApplied runs. The postfix reads the resulting status sum and, unless the
 * character is a living skeleton or invincible, fills part of the free room with random dizziness
 * and then random fatigue. It then pushes the statuses and redraws the bar.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;
using Photon.Realtime;
using Peak.Afflictions;
using Zorro.Core;

namespace coopPlus
{
    // Pandora (Affliction_Chaos): fatigue and dizziness are cleared before the
    // roll. Afterwards, unless the player is a living skeleton or invincible,
    // the remaining room below a full status bar is split into random
    // dizziness and fatigue.
    [HarmonyPatch(typeof(Affliction_Chaos), "OnApplied")]
    internal static class Affliction_Chaos_Patch_PreserveTotal
    {
        /// <summary>
        /// Filled on first lookup; if the field is absent it stays null and every later call
        /// repeats the lookup.
        /// </summary>
        private static FieldInfo _isInvincibleField;

        private static bool IsInvincible(Character character)
        {
            if (character == null || character.data == null)
                return false;

            try
            {
                if (_isInvincibleField == null)
                    _isInvincibleField = typeof(CharacterData).GetField("isInvincible", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (_isInvincibleField != null)
                    return (bool)_isInvincibleField.GetValue(character.data);
            }
            catch { }

            return false;
        }

        private static bool IsLivingSkeleton(Character character)
        {
            if (character == null || character.data == null)
                return false;
            // Dead or fully passed-out skeletons are not exempt here and go on to the
            // invincibility check.
            return character.data.isSkeleton && !character.data.dead && !character.data.fullyPassedOut;
        }

        [HarmonyPrefix]
        private static void Prefix(Affliction_Chaos __instance)
        {
            Character character = __instance.character;
            if (character == null || !character.IsLocal) return;

            if (IsLivingSkeleton(character))
            {
                FatigueConsts.ClearFatigue(character);
                DizzinessConsts.ClearDizziness(character);
            }
            else
            {
                FatigueConsts.ClearFatigue(character);
                DizzinessConsts.ClearDizziness(character);
                // Both branches clear the same two statuses; invincibility only adds a debug log
                // here, and the actual skip happens in the postfix.
                if (IsInvincible(character) && DizzinessConsts.DebugMode)
                    DizzinessConsts.Logger?.LogInfo("[coopPlus/Pandora] Invincible — cleared but won't add");
            }
        }

        [HarmonyPostfix]
        private static void Postfix(Affliction_Chaos __instance)
        {
            Character character = __instance.character;
            if (character == null || !character.IsLocal) return;
            if (IsLivingSkeleton(character)) return;
            if (IsInvincible(character)) return;

            // Read after the original method has run and after the prefix cleared fatigue and
            // dizziness.
            float total = character.refs.afflictions.statusSum;
            float room = 1f - total;
            if (room <= 0.01f) return;

            // Example: statusSum 0.4 gives room 0.6; a dizziness roll of 0.2 adds 0.12, leaving
            // 0.48, and a fatigue roll of 0.25 adds 0.12. At most room times 0.675 is added, so
            // this roll never fills the bar.
            float dizziness = room * UnityEngine.Random.Range(0f, 0.35f);
            float remaining = room - dizziness;
            float fatigue = remaining * UnityEngine.Random.Range(0f, 0.5f);

            if (dizziness > 0.01f) DizzinessConsts.AdjustDizziness(character, dizziness);
            if (fatigue > 0.01f) FatigueConsts.AdjustFatigue(character, fatigue);

            character.refs.afflictions.PushStatuses(null);
            GUIManager.instance.bar.ChangeBar();

            if (DizzinessConsts.DebugMode)
                DizzinessConsts.Logger?.LogInfo($"[coopPlus/Pandora] Total={total:F3}, " + $"Added Dizziness={dizziness:F3}, Fatigue={fatigue:F3}");
        }
    }
}
