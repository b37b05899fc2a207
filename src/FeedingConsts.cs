/*
 * Feeding tuning: stamina bonuses for the fed player and the giver, and the feeding window, plus a
 * static logger that is null until assigned.
 */
using BepInEx.Logging;

namespace coopPlus
{
    public static class FeedingConsts
    {
        // Stamina bonus multiplier when fed
        public const float EXTRA_STAMINA_MULTIPLIER = 1.26f;

        // 固定额外体力加成
        public const float FLAT_EXTRA_STAMINA_BONUS = 0.05f;

        // 喂食窗口时长（秒）
        public const float FED_WINDOW = 1f;

        // 给予者的固定额外体力加成
        public const float GIVER_FLAT_EXTRA_STAMINA_BONUS = 0.025f;


        // Logger
        public static ManualLogSource Logger;

        // debug 控制
        public static bool DebugMode = false;
    }
}
