/*
 * Before the game samples player input, holds and shakes movement input in proportion to dizziness
 * once it is above 0.1. A new movement value is accepted only after a delay that grows with
 * dizziness, and in between the last accepted value is replayed. Above 0.2, random jitter is added
 * and the result clamped to unit length. The held input and its timestamp are static, so every
 * CharacterInput this patch runs for shares them.
 */
using HarmonyLib;
using UnityEngine;

namespace coopPlus
{
    [HarmonyPatch(typeof(CharacterInput), nameof(CharacterInput.Sample))]
    internal static class CharacterInput_Sample_Patch
    {
        private static Vector2 lastMovementInput = Vector2.zero;
        private static float lastInputTime = 0f;

        [HarmonyPrefix]
        private static void Prefix(CharacterInput __instance, bool playerMovementActive)
        {
            if (!playerMovementActive)
                return;

            Character character = Character.localCharacter;
            if (character == null || character.input != __instance)
            {
                character = __instance.GetComponent<Character>();
                if (character == null)
                    return;
            }

            DizzinessTracker tracker = TrackerCache.Dizziness(character);
            if (tracker == null)
                return;

            float dizziness = tracker.dizzinessValue;
            if (dizziness <= 0.1f)
                return;

            // 输入延迟（眩晕感更强时输入延迟更长）
            float delayTime = Mathf.Lerp(0f, 4f, dizziness);
            if (Time.time - lastInputTime > delayTime)
            {
                lastMovementInput = __instance.movementInput;
                lastInputTime = Time.time;
            }
            else
            {
                __instance.movementInput = lastMovementInput;
            }

            // jitter 随眩晕值增大
            if (dizziness > 0.2f)
            {
                // The jitter half-range grows from 0 at 0.2 dizziness to 0.3 at full; 0.6
                // dizziness gives 0.15 per axis.
                float jitterScale = Mathf.Lerp(0f, 0.3f, (dizziness - 0.2f) / 0.8f);
                __instance.movementInput += new Vector2(
                    UnityEngine.Random.Range(-jitterScale, jitterScale),
                    UnityEngine.Random.Range(-jitterScale, jitterScale)
                );
                __instance.movementInput = Vector2.ClampMagnitude(__instance.movementInput, 1f);
            }
        }
    }
}
