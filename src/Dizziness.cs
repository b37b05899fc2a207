/*
 * Holds the dizziness tuning values and helpers, along with Harmony patches that tie the fatigue
 * and dizziness trackers into the game's character status logic. The helpers read and write a
 * character's DizzinessTracker through TrackerCache, and the gain multiplier is derived from
 * Ascents.etcDamageMultiplier. The patches make non-trivial fatigue or dizziness count as a
 * meaningful temporary status and add both values to the affliction total. They also clear both
 * values when the local character becomes a skeleton, and attach the tracker, RPC receiver and
 * control components to every character as it wakes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace coopPlus
{
    /// <summary>
    /// The numeric values are compile-time constants; Logger, DebugMode and the icon sprite are
    /// filled in by the plugin at load.
    /// </summary>
    public static class DizzinessConsts
    {
        // 触发眩晕的速度阈值
        public const float SPEED_THRESHOLD = 7f;
        
        // 眩晕值基础增长率
        public const float DIZZINESS_GAIN_BASE = 0.0012f;
        
        // 恢复速度
        public const float RECOVERY_PER_SEC = 0.025f;
        
        public const float REST_REQUIRED = 7f;

        // 持续速度延迟
        public const float SUSTAINED_VELOCITY_DELAY = 0.25f;
        // 单秒时间内最多增加的眩晕值
        public const float MAX_DIZZINESS_GAIN_PER_SECOND = 0.2f;

        // 药物恢复参数
        public const float CURE_ALL_REDUCTION = 0.2f;
        public const float SPORTS_DRINK_REDUCTION = 0.25f;
        public const float ALOE_VERA_REDUCTION = 0.35f;

        public const float ENERGY_DRINK_REDUCTION = 0.25f;
        /// <summary>
        /// Pairs with the duration below: a reduction of 0.75 over 30 seconds averages 0.025 per
        /// second.
        /// </summary>
        public const float MEDICINAL_ROOT_TOTAL_REDUCTION = 0.75f;
        public const float MEDICINAL_ROOT_DURATION_SECONDS = 30f;

        public const string CUSTOM_BAR_NAME = "DizzinessCustomBar";

        public static ManualLogSource Logger;
        public static bool DebugMode = false;

        /// <summary>
        /// Stays null until LoadIconSprite succeeds; the bar injector checks it before use.
        /// </summary>
        public static Sprite DizzinessIconSprite;
        
        /// <summary>
        /// Any exception from reading Ascents.etcDamageMultiplier is swallowed and treated as the
        /// neutral value 1.
        /// </summary>
        public static float GetEtcDamageMultiplier()
        {
            try
            {
                // Ascents类的typeName是etc，所以字段是etcDamageMultiplier
                return Ascents.etcDamageMultiplier;
            }
            catch
            {
                return 1f; // 默认值
            }
        }

        // 检查是否禁用眩晕系统（0倍增益）
        public static bool IsDizzinessDisabled()
        {
            // Uses a small tolerance instead of an exact comparison with zero on a float.
            return GetEtcDamageMultiplier() <= 0.001f;
        }
        
        // 获取眩晕增益倍率（0倍、1倍、3倍或5倍）
        public static float GetGainMultiplier()
        {
            // Buckets the value in order: 0.5 returns 1, 1.0 passes the first two checks and
            // returns 3, and 2.0 returns 5.
            float multiplier = GetEtcDamageMultiplier();
            
            if (multiplier <= 0.001f) return 0f;      // 无效果
            if (multiplier <= 0.6f) return 1f;        // 正常
            if (multiplier <= 1.5f) return 3f;        // 中等
            return 5f;                                // 地狱及更高
        }

        public static void LoadIconSprite()
        {
            try
            {
                // The manifest lookup uses the bare file name with no namespace prefix, so the
                // embedded resource must carry exactly this name.
                string resourceName = "dizzy_icon.png";
                using (var stream = typeof(DizzinessConsts).Assembly
                    .GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        Logger?.LogWarning("Dizziness icon not found in resources!");
                        return;
                    }

                    using (var ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // LoadImage replaces the 2x2 size with the dimensions of the decoded
                        // image.
                        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        tex.wrapMode = TextureWrapMode.Clamp;
                        tex.filterMode = FilterMode.Bilinear;
                        
                        // If decoding returns false, nothing is logged and the sprite stays null.
                        if (tex.LoadImage(ms.ToArray()))
                        {
                            // The rect covers the whole texture, and the pivot sits at its centre.
                            DizzinessIconSprite = Sprite.Create(
                                tex,
                                new Rect(0, 0, tex.width, tex.height),
                                new Vector2(0.5f, 0.5f)
                            );
                            Logger?.LogInfo($"Dizziness icon loaded: {tex.width}x{tex.height}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError($"Dizziness LoadIconSprite failed: {ex}");
            }
        }

        /// <summary>
        /// The alpha here is not used on the bar, because the injector keeps each image's own
        /// alpha.
        /// </summary>
        public static readonly Color DizzinessColor = new Color(0.25f, 0.88f, 0.82f, 1f);

        /// <summary>
        /// Returns true only when a value above 0.001 was actually reset, so callers can tell
        /// whether anything changed.
        /// </summary>
        public static bool ClearDizziness(Character character)
        {
            if (character == null)
                return false;

            var tracker = TrackerCache.Dizziness(character);
            if (tracker == null)
                return false;

            if (tracker.dizzinessValue <= 0.001f)
                return false;

            tracker.dizzinessValue = 0f;
            return true;
        }

        /// <summary>
        /// Adds a signed amount and clamps the result to 0..1. For example, 0.9 plus 0.25 becomes 1
        /// and 0.1 minus 0.35 becomes 0. Returns false when the clamped result matches the current
        /// value, as when subtracting from 0.
        /// </summary>
        public static bool AdjustDizziness(Character character, float amount)
        {
            if (character == null || amount == 0f)
                return false;

            var tracker = TrackerCache.Dizziness(character);
            if (tracker == null)
                return false;

            float current = tracker.dizzinessValue;
            float target = Mathf.Clamp01(current + amount);
            if (Mathf.Approximately(current, target))
                return false;

            tracker.dizzinessValue = target;
            return true;
        }
    }

    /// <summary>
    /// Only ever turns a false result into true, and does so when either tracker is above 0.05.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Character), nameof(Character.HasMeaningfulTempStatuses))]
    internal static class Character_HasMeaningfulTempStatuses_Patch
    {
        [HarmonyLib.HarmonyPostfix]
        private static void Postfix(Character __instance, ref bool __result)
        {
            if (__result)
                return;  // 原方法已判定为true

            // The bool return is ignored; when no entry exists both outputs are null, so both
            // checks below fall through.
            TrackerCache.TryGet(__instance, out FatigueTracker fatigueTracker, out DizzinessTracker dizzinessTracker);

            if (fatigueTracker != null)
            {
                if (fatigueTracker.fatigueValue > 0.05f)
                {
                    __result = true;
                }
            }

            if (dizzinessTracker != null)
            {
                if (dizzinessTracker.dizzinessValue > 0.05f)
                {
                    __result = true;
                }
            }
        }
    }

    // 状态栏计算对照
    [HarmonyLib.HarmonyPatch(typeof(CharacterAfflictions), "statusSum", HarmonyLib.MethodType.Getter)]
    internal static class CharacterAfflictions_statusSum_Patch
    {
        [HarmonyLib.HarmonyPostfix]
        private static void Postfix(CharacterAfflictions __instance, ref float __result)
        {
            if (__instance.character == null)
                return;

            // Adds the tracker values unscaled to the game's total, so a dizziness of 0.3 raises
            // statusSum by 0.3.
            if (!TrackerCache.TryGet(__instance.character, out FatigueTracker fatigueTracker, out DizzinessTracker dizzinessTracker))
                return;

            if (fatigueTracker != null)
                __result += fatigueTracker.fatigueValue;
            if (dizzinessTracker != null)
                __result += dizzinessTracker.dizzinessValue;
        }
    }

    /// <summary>
    /// Targets the property setter by its method name set_isSkeleton; the postfix receives the
    /// value being assigned.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(CharacterData), "set_isSkeleton")]
    internal static class CharacterData_SetSkeleton_Patch
    {
        [HarmonyLib.HarmonyPostfix]
        private static void Postfix(CharacterData __instance, bool value)
        {
            if (!value)
                return;

            Character character = __instance.GetComponent<Character>();
            // Only the owning machine clears the values, so each client changes only its own
            // character's trackers.
            if (character == null || !character.IsLocal)
                return;

            // 变成骷髅时把疲劳和眩晕全部清掉
            FatigueConsts.ClearFatigue(character);
            DizzinessConsts.ClearDizziness(character);
        }
    }

    /// <summary>
    /// Runs for every Character, local or remote, so all player objects carry the same components;
    /// each add is guarded, so the plugin's fallback never duplicates them.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Character), "Awake")]
    internal static class Character_Awake_Patch
    {
        [HarmonyLib.HarmonyPostfix]
        private static void Postfix(Character __instance)
        {
            var go = __instance.gameObject;

            // 对所有角色检查并附加跟踪器
            if (go.GetComponent<FatigueTracker>() == null)
            {
                go.AddComponent<FatigueTracker>();
            }
            
            if (go.GetComponent<FatigueRpcReceiver>() == null)
            {
                go.AddComponent<FatigueRpcReceiver>();
            }

            if (go.GetComponent<DizzinessTracker>() == null)
            {
                go.AddComponent<DizzinessTracker>();
            }
            
            if (go.GetComponent<DizzinessRpcReceiver>() == null)
            {
                go.AddComponent<DizzinessRpcReceiver>();
            }
            
            if (go.GetComponent<DizzinessControlModifier>() == null)
            {
                go.AddComponent<DizzinessControlModifier>();
            }
        }
    }
}
