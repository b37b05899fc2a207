/*
 * Tuning for scuttle climbing: when repeated re-grabs start costing extra stamina, how pitch
 * bounds the penalty, and how overdrained stamina is refunded under per-event and sliding-window
 * caps.
 */
using BepInEx.Logging;

namespace coopPlus
{
    /// <summary>
    /// Constants and logger reference for Scuttle mechanics.
    /// </summary>
    public static class ScuttleConsts
    {
        public static ManualLogSource Logger;
        public static bool DebugMode = false;

        public const float REGRAB_PENALTY = 0.15f;
        /// <summary>
        /// Named in milliseconds, while every other window here is named in seconds.
        /// </summary>
        public const float REGRAB_WINDOW_MS = 600f;
        public const int PENALTY_START_AT = 2;
        public const float REGRAB_PENALTY_MULTIPLIER = 0.5f;
        public const float MAX_REGRAB_PENALTY_MULTIPLIER = 2f;
        public const float MIN_PITCH_FOR_PENALTY = 0f;
        /// <summary>
        /// Lies below MIN_PITCH_FOR_PENALTY, so the two mark a pitch band from -10 to 0.
        /// </summary>
        public const float MAX_PITCH_FOR_EXPLOIT = -10f;
        public const float TENDERFOOT_BASELINE = 0.14f;
        // Angle limits for multiplier
        public const float MAX_ANGLE_MULTIPLIER = 2.5f;
        /// <summary>
        /// With MAX_ANGLE_MULTIPLIER this gives an angle multiplier range of 0.1 to 2.5.
        /// </summary>
        public const float MIN_ANGLE_MULTIPLIER = 0.1f;
        // Minimum overdrain to trigger refund
        public const float MIN_OVERDRAIN_TO_REFUND = 0.02f;
        // Refund percentage of overdrain
        public const float REFUND_PERCENTAGE = 0.95f;
        // Per-event refund cap
        public const float MAX_REFUND_PER_EVENT = 0.35f;
        // Sliding-window global refund cap
        public const float MAX_REFUND_PER_WINDOW = 0.6f;
        // Sliding-window cap duration
        public const float REFUND_WINDOW_SECONDS = 10f;
        // Minimum climb duration before compensation can apply
        public const float MIN_CLIMB_DURATION_SECONDS = 0.2f;
        // Maximum stamina refundable within the compensation window
        public const float MAX_COMPENSATION_PER_WINDOW = 0.5f;
        // Sliding window duration for compensation cap
        public const float COMPENSATION_WINDOW_SECONDS = 10f;
        /// <summary>
        /// Paired with MAX_IMMEDIATE_COMPENSATION to form a 0.08 to 0.25 range.
        /// </summary>
        public const float MIN_IMMEDIATE_COMPENSATION = 0.08f;
        public const float MAX_IMMEDIATE_COMPENSATION = 0.25f;
    }
}
