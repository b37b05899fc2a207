/*
 * Holds huddle stamina-reward tuning, plus a shared logger and a debug switch that are the only
 * fields set at runtime.
 */
using BepInEx.Logging;

namespace coopPlus
{
    /// <summary>
    /// Constants and logger reference for Huddle Up stamina rewards.
    /// </summary>
    public static class HuddleUpConsts
    {
        /// <summary>
        /// Stays null until some caller assigns it, so logging through it must wait until then.
        /// </summary>
        public static ManualLogSource Logger;
        /// <summary>
        /// Unlike NIGHT_ONLY, which is const, this can be flipped without rebuilding.
        /// </summary>
        public static bool DebugMode = false;

        // Coldness change required between ticks to count as "huddling"
        public const float REQUIRED_COLD_REDUCTION = 0.025f;
        // Base stamina reward per tick while huddling
        public const float STAMINA_REWARD = 0.0042f;
        // Only grant when it's night on the island
        public const bool NIGHT_ONLY = true;
        // Cleanup interval for stale cache entries, in frames
        public const int CLEANUP_INTERVAL_FRAMES = 3600;
        // Source must have updated within this many seconds to be considered active.
        public const float SOURCE_STALE_SECONDS = 30f;
    }
}
