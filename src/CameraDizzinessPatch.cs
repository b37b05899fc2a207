/*
 * Distorts the local player's view and movement input before the game's CameraLook runs, scaled by
 * dizziness. Above 0.05 it sways the look angles, and above 0.4 it adds a chance of a random
 * lurch. Above 0.15 it rotates and jitters the raw look input, and above 0.3 it adds noise to
 * movement input. Dead or fully passed-out characters are left alone. The sway phase and lurch
 * timer are static, so every call of the patch shares them.
 */
using HarmonyLib;
using UnityEngine;
using System;

namespace coopPlus
{
    [HarmonyPatch(typeof(CharacterMovement), nameof(CharacterMovement.CameraLook))]
    internal static class CameraDizzinessPatch
    {

        private static float swayPhase = 0f;
        private static float lurchTimer = 0f;

        [HarmonyPrefix]
        private static void Prefix(CharacterMovement __instance)
        {
            // If the cached local character does not own this movement, falls back to the
            // movement's own Character and bails unless that character is local.
            var character = Character.localCharacter;
            if (character == null || character.refs == null)
                return;
            if (character.refs.movement != __instance)
            {
                character = __instance.GetComponent<Character>();
                if (character == null || !character.IsLocal)
                    return;
            }

            DizzinessTracker tracker = TrackerCache.Dizziness(character);
            if (tracker == null)
                return;

            float dizziness = tracker.dizzinessValue;
            if (dizziness <= 0.05f) return;
            if (character.data.dead || character.data.fullyPassedOut) return;

            // 基础强度
            float baseStrength = Mathf.Clamp01((dizziness - 0.05f) / (1f - 0.05f));

            // 输入劫持 + 视角噪声
            if (character.input != null && dizziness > 0.15f)
            {
                float inputStrength = Mathf.Clamp01((dizziness - 0.15f) / (1f - 0.15f));
                // Two slow sine waves combine into a rotation of up to 135 degrees at full
                // strength, and that rotation is applied to the look input vector.
                float rotationDeg = Mathf.Sin(Time.time * 1.2f) * 90f * inputStrength + Mathf.Sin(Time.time * 0.6f) * 45f * inputStrength;
                float rotationRad = rotationDeg * Mathf.Deg2Rad;
                Vector2 rotatedLook = new Vector2(
                    character.input.lookInput.x * Mathf.Cos(rotationRad) - character.input.lookInput.y * Mathf.Sin(rotationRad),
                    character.input.lookInput.x * Mathf.Sin(rotationRad) + character.input.lookInput.y * Mathf.Cos(rotationRad)
                );
                float noiseStrength = inputStrength * 0.8f;
                // Perlin output in 0..1 is shifted and doubled into -1..1 before scaling.
                Vector2 lookNoise = new Vector2(
                    (Mathf.PerlinNoise(Time.time * 4f, 0f) - 0.5f) * 2f * noiseStrength,
                    (Mathf.PerlinNoise(Time.time * 3f, 1000f) - 0.5f) * 2f * noiseStrength
                );
                character.input.lookInput = rotatedLook + lookNoise;
            }

            // 视角晃动
            float frequency = 0.8f + dizziness * 0.8f;
            swayPhase += Time.deltaTime * frequency;

            float lookDeltaX = Mathf.Sin(swayPhase) * baseStrength * 60f;
            // Y uses a slower cosine at half the amplitude of X, so the sway traces an uneven loop
            // rather than a line.
            float lookDeltaY = Mathf.Cos(swayPhase * 0.8f) * baseStrength * 30f;

            // 歪脖
            lurchTimer += Time.deltaTime;
            // The timer keeps counting until a lurch fires, so after 3 seconds every frame rolls
            // again; the chance per frame is 0.2 at 0.7 dizziness and 0.4 at full.
            if (dizziness > 0.4f && lurchTimer > 3f)
            {
                float lurchIntensity = (dizziness - 0.4f) / 0.6f;
                if (UnityEngine.Random.value < lurchIntensity * 0.4f)
                {
                    float lurchRotationX = UnityEngine.Random.Range(-35f, 35f) * lurchIntensity;
                    float lurchRotationY = UnityEngine.Random.Range(-20f, 20f) * lurchIntensity;
                    lookDeltaX += lurchRotationX;
                    lookDeltaY += lurchRotationY;
                    lurchTimer = 0f;
                }
            }

            // 轻微随机扰动
            Vector2 swayNoise = new Vector2(
                (Mathf.PerlinNoise(Time.time * 1.5f, 0f) - 0.5f) * 8f * baseStrength,
                (Mathf.PerlinNoise(Time.time * 1.2f, 1000f) - 0.5f) * 5f * baseStrength
            );
            lookDeltaX += swayNoise.x;
            lookDeltaY += swayNoise.y;

            // Deltas are scaled by frame time times 3, so an X delta of 60 at full strength moves
            // lookValues.x at 180 per second at the sine's peak.
            character.data.lookValues.x += lookDeltaX * Time.deltaTime * 3f;
            character.data.lookValues.y += lookDeltaY * Time.deltaTime * 3f;
            // Pitch is clamped to ±85 after the change.
            character.data.lookValues.y = Mathf.Clamp(character.data.lookValues.y, -85f, 85f);

            // 移动噪声
            if (dizziness > 0.3f)
            {
                // Ramps from 0 at 0.3 dizziness to 1 at full; the clamp afterward keeps the input
                // no longer than a full stick push.
                float moveJitter = Mathf.Clamp01((dizziness - 0.3f) / 0.7f);
                float moveNoiseScale = moveJitter * 0.4f;
                character.input.movementInput += new Vector2(
                    (Mathf.PerlinNoise(Time.time * 2f, 0f) - 0.5f) * 2f * moveNoiseScale,
                    (Mathf.PerlinNoise(Time.time * 1.5f, 1000f) - 0.5f) * 2f * moveNoiseScale
                );
                character.input.movementInput = Vector2.ClampMagnitude(character.input.movementInput, 1f);
            }
        }
    }
}
