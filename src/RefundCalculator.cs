/*
 * Estimates how much stamina a climb of a given length and pitch should have cost, and turns any
 * loss above that into a capped refund for forced re-grab climbs.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus
{
    public static class RefundCalculator
    {
        // Returns the baseline climb stamina drain rate per second, scaled by
        // the ascent climb stamina multiplier and the difficulty setting.
        public static float GetDifficultyBaseline()
        {
            // Example: a multiplier of 1 gives 0.14 per second, or 0.56 when the hard branch
            // applies.
            float ascentDiff = Ascents.climbStaminaMultiplier;
            // Apply the hard multiplier only when the setting value is 1.
            if (RunSettings.GetValue(RunSettings.SETTINGTYPE.Difficulty, false) == 1)
            {
                ascentDiff *= 4f;
            }
            return ScuttleConsts.TENDERFOOT_BASELINE * ascentDiff;
        }

        // Expected drain rate by pitch, interpolated linearly:
        // Level and slightly tilted: pitch in [-10, 0] -> drain = baseline.
        // Upward: pitch above 0 -> drain rises by 1.5x baseline per 60 degrees,
        //   capped at baseline * 2.5.
        // Downward: pitch below -10 -> drain falls by 0.9x baseline per 60 degrees,
        //   floored at baseline * 0.1.
        public static float GetExpectedDrainRate(float pitch)
        {
            float baseline = GetDifficultyBaseline();

            // Ideal grip band.
            if (pitch >= ScuttleConsts.MAX_PITCH_FOR_EXPLOIT && pitch <= ScuttleConsts.MIN_PITCH_FOR_PENALTY)
            {
                return baseline;
            }

            // Upward climb.
            if (pitch > ScuttleConsts.MIN_PITCH_FOR_PENALTY)
            {
                // Example: pitch 30 gives 1.75 times baseline; pitch 60 and above hits the 2.5
                // cap.
                float upward = 1f + (pitch - ScuttleConsts.MIN_PITCH_FOR_PENALTY) / 60f * 1.5f;
                return baseline * Mathf.Min(upward, ScuttleConsts.MAX_ANGLE_MULTIPLIER);
            }

            // Downward climb.
            if (pitch < ScuttleConsts.MAX_PITCH_FOR_EXPLOIT)
            {
                float downwardRange = Mathf.Abs(pitch) - Mathf.Abs(ScuttleConsts.MAX_PITCH_FOR_EXPLOIT);
                // Example: pitch -40 is 30 past the band and gives 0.55 times baseline; the 0.1
                // floor is reached at -70.
                float downward = 1f - downwardRange / 60f * 0.9f;
                return baseline * Mathf.Max(downward, ScuttleConsts.MIN_ANGLE_MULTIPLIER);
            }

            return baseline;
        }

        public static float CalculateExpectedLoss(float duration, float pitch)
        {
            return duration * GetExpectedDrainRate(pitch);
        }

        public static float CalculateRefund(float duration, float actualLoss, float startStamina, float pitch)
        {
            var expectedLoss = CalculateExpectedLoss(duration, pitch);
            var extraLoss = actualLoss - expectedLoss;

            // Losses within 0.02 of the expected amount count as normal and get nothing.
            if (extraLoss <= ScuttleConsts.MIN_OVERDRAIN_TO_REFUND) return 0.0f;

            // Example at baseline 0.14: a one-second level climb losing 0.3 is 0.16 over, giving a
            // refund of 0.152.
            var refund = extraLoss * ScuttleConsts.REFUND_PERCENTAGE;
            refund = Mathf.Min(refund, ScuttleConsts.MAX_REFUND_PER_EVENT);

            // This works out to max(0, actualLoss), so the refund never exceeds the stamina
            // actually lost.
            var maxRefund = Mathf.Max(0.0f, startStamina - (startStamina - actualLoss));
            refund = Mathf.Min(refund, maxRefund);

            return refund;
        }
    }
}
