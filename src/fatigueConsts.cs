/*
 * Shared fatigue settings and helpers: tuning constants, the logger and debug flag, and a gain
 * multiplier stepped from the ascent damage multiplier. It also provides clamped adjust and clear
 * helpers that find the tracker through TrackerCache, and loading of the embedded bar icon.
 * LoadIconSprite must run before FatigueBarInjector.TryInjectBar for the new bar to get this icon;
 * otherwise the template's icon stays.
 */
using BepInEx.Logging;
using UnityEngine;
using System.IO;
using Zorro.Core;

namespace coopPlus
{
    public static class FatigueConsts
    {
        public const string CUSTOM_BAR_NAME = "FatigueCustomBar";
        public const float PLAY_DEAD_RECOVERY_MULTIPLIER = 1.66f;

        public const float ENERGY_DRINK_BONUS_FATIGUE = 0f;    // %

        public const float EXERTION_WINDOW_SECONDS = 260f;
        public const float MAX_STAMINA_FOR_EXERTION = 12f;
        public const float BASE_EXERTION_RATE = 0.0125f;
        public const float MAX_EXERTION_RATE = 0.125f;
        public const float BASE_RECOVERY_RATE = 0.0016f;
        public const float ZERO_STAMINA_FATIGUE = 0.025f;
        public const float ZERO_STAMINA_FATIGUE_INTERVAL = 2f;
        public const float EXTRA_STAMINA_FATIGUE_REDUCTION_RATIO = 0.182f;
        public const float EXTRA_STAMINA_FATIGUE_RESISTANCE = 0f;
        public const float EXTRA_STAMINA_EXERTION_RELIEF_RATIO = 1.197f;   
        public const float STAMINA_INFLUENCE = 1f;
        public const float STAMINA_USAGE_WINDOWS = 20f;


        public static ManualLogSource Logger;
        public static bool DebugMode = false;

        /// <summary>
        /// If reading Ascents.etcDamageMultiplier throws, it falls back to 1.0, which
        /// GetGainMultiplier turns into 2.
        /// </summary>
        public static float GetEtcDamageMultiplier()
        {
            try
            {
                return Ascents.etcDamageMultiplier;
            }
            catch
            {
                return 1.0f;
            }
        }

        /// <summary>
        /// Fatigue counts as off when the multiplier is 0.001 or less.
        /// </summary>
        public static bool IsFatigueDisabled() => GetEtcDamageMultiplier() <= 0.001f;

        /// <summary>
        /// Steps: up to 0.001 gives 0, up to 0.6 gives 1, up to 1.5 gives 2, and anything higher
        /// gives 3. For example, 1.0 gives 2 and 2.0 gives 3.
        /// </summary>
        public static float GetGainMultiplier()
        {
            float mult = GetEtcDamageMultiplier();

            if (mult <= 0.001f)
                return 0.0f;

            if (mult <= 0.600f)
                return 1.00f;

            if (mult <= 1.500f)
                return 2.00f;

            return 3.00f;
        }

        public static bool ClearFatigue(Character character)
        {
            if (character == null) return false;
            FatigueTracker tracker = TrackerCache.Fatigue(character);
            if (tracker == null) return false;

            // Returns false and changes nothing when fatigue is already 0.001 or less; true means
            // it was reset to 0.
            if (tracker.fatigueValue <= 0.001f) return false;

            tracker.fatigueValue = 0f;
            return true;
        }

        public static bool AdjustFatigue(Character character, float amount)
        {
            if (character == null || amount == 0f) return false;
            FatigueTracker tracker = TrackerCache.Fatigue(character);
            if (tracker == null) return false;

            float old = tracker.fatigueValue;
            // Clamped to 0–1, so 0.9 plus 0.3 gives 1.0.
            float newValue = Mathf.Clamp01(old + amount);

            // Returns false when the clamp leaves the value unchanged, for example when adding to
            // a value already at 1.
            if (Mathf.Approximately(old, newValue)) return false;

            tracker.fatigueValue = newValue;
            return true;
        }

        public static Sprite FatigueIconSprite;

        public static void LoadIconSprite()
        {
            try
            {
                // The name must match the embedded resource's logical name exactly, or the stream
                // is null.
                using (Stream stream = typeof(FatigueConsts).Assembly.GetManifestResourceStream("fatigue_icon.png"))
                {
                    if (stream == null)
                    {
                        Logger?.LogWarning("Fatigue icon not found in resources!");
                        return;
                    }

                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // LoadImage resizes the 2x2 placeholder texture to the image's own
                        // dimensions.
                        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        tex.wrapMode = TextureWrapMode.Clamp;
                        tex.filterMode = FilterMode.Bilinear;
                        // If decoding fails, FatigueIconSprite stays null and no message is
                        // logged.
                        if (tex.LoadImage(ms.ToArray()))
                        {
                            // The sprite covers the whole texture with a centred pivot.
                            FatigueIconSprite = Sprite.Create(
                                tex,
                                new Rect(0, 0, tex.width, tex.height),
                                new Vector2(0.5f, 0.5f)
                            );
                            Logger?.LogInfo($"Fatigue icon loaded: {tex.width}x{tex.height}");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger?.LogError($"LoadIconSprite failed: {ex}");
            }
        }

        /// <summary>
        /// Opaque orange; the injector keeps each bar image's own alpha instead of this one.
        /// </summary>
        public static readonly Color FatigueColor = new Color(1f, 0.5f, 0f, 1f);
        public static float _lastLoggedFatigue = -1f;
    }
}
