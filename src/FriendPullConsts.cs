/*
 * Fixed tuning values for pulling a friend: reach, cone angle, vertical limit, stamina cost, gains
 * and cooldowns.
 */
namespace coopPlus
{
    public static class FriendPullConsts
    {
        /// <summary>
        /// The only mutable field here, so it can be switched at runtime while the constants stay
        /// fixed at build.
        /// </summary>
        public static bool DebugMode = false;
        public const float PULL_RANGE = 6.3f;
        public const float PULL_ANGLE_DEGREES = 60f;
        public const float PULL_VERTICAL_LIMIT = 1f;
        public const float PULL_FORCE_MULTIPLIER = 1f;
        public const bool ENABLE_STAMINA_FREEZE = true;
        public const float STAMINA_FREEZE_COOLDOWN = 0.666f;
        public const float PULL_STAMINA_COST = 0.05f;
        public const float PULL_DRAIN_COOLDOWN = 1.67f;
        public const float PULLER_EXTRA_STAMINA_GAIN = 0.015f;
        public const float PULLED_EXTRA_STAMINA_GAIN = 0.023f;
        public const float PULL_UP_HEIGHT_THRESHOLD = 1.75f;
    }
}
