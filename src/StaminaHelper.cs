/*
 * Changes stamina for the re-grab patches, with one entry point for penalties and one for refunds;
 * the reflected method is cached in a static field across calls.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using System.Reflection;

namespace coopPlus
{
    public static class StaminaHelper
    {
        /// <summary>
        /// Null until the first penalty; reset to null after a failed invoke, so the next penalty
        /// repeats the lookup.
        /// </summary>
        private static MethodInfo _useStaminaMethod;

        // Apply a stamina PENALTY (reduction).
        // Calls the character's non-public UseStamina method through reflection;
        // if it cannot be found or invoked, the stamina is reduced directly.
        public static void ApplyStaminaPenalty(Character character, float amount)
        {
            // Zero or negative penalties do nothing.
            if (character == null || amount <= 0) return;

            if (_useStaminaMethod == null)
            {
                _useStaminaMethod = typeof(Character).GetMethod(
                    "UseStamina",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );
            }

            if (_useStaminaMethod != null)
            {
                try
                {
                    _useStaminaMethod.Invoke(character, new object[] { amount, true, false });
                    return;
                }
                catch
                {
                    // If the signature ever changes between game versions, fall
                    // back to reducing the stamina directly.
                    _useStaminaMethod = null;
                }
            }

            // Clamped at 0, so a penalty larger than current stamina empties it without going
            // negative; extra stamina is not touched.
            character.data.currentStamina = Mathf.Max(0f, character.data.currentStamina - amount);
        }

        // Apply a stamina REFUND (addition).
        public static void ApplyStaminaRefund(Character character, float amount)
        {
            // Refunds of 0.001 or less are ignored.
            if (amount <= 0.001f || character == null) return;
            character.AddStamina(amount);
        }
    }
}
