/*
 * Adds a dizziness bar to the stamina HUD and controls its size. The plugin calls TryInjectBar
 * each frame; it waits until the GUI and its affliction bars exist, then clones the Crab
 * affliction bar and recolours it. It appends the clone to StaminaBar.afflictions through
 * reflection and stops trying after a success or any failure. The ChangeAffliction prefix lets
 * every other bar run normally, but for the injected bar it sizes the bar from the observed
 * character's dizziness and shows or hides it.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Reflection;

namespace coopPlus
{
    public static class DizzinessBarInjector
    {
        /// <summary>
        /// Also serves as the identity the prefix compares against; it stays null until injection
        /// succeeds.
        /// </summary>
        public static BarAffliction injectedBar;
        /// <summary>
        /// Latched to true on any hard failure, so injection is not retried afterward.
        /// </summary>
        private static bool injectionFailed = false;

        public static void TryInjectBar()
        {
            if (injectedBar != null || injectionFailed)
                return;

            try
            {
                // A missing GUI or bar array returns without latching a failure, so the next frame
                // tries again.
                if (GUIManager.instance == null)
                {
                    return;
                }

                StaminaBar staminaBar = GUIManager.instance.bar;
                if (staminaBar == null || staminaBar.afflictions == null || staminaBar.afflictions.Length == 0)
                {
                    return;
                }

                // 找模板（取蟹状态条作为模板）
                BarAffliction templateBar = null;
                // Uses the first non-null Crab bar it finds as the template.
                foreach (var bar in staminaBar.afflictions)
                {
                    if (bar != null && bar.afflictionType == CharacterAfflictions.STATUSTYPE.Crab)
                    {
                        templateBar = bar;
                        break;
                    }
                }

                if (templateBar == null)
                {
                    DizzinessConsts.Logger.LogWarning("Crab template bar not found in StaminaBar.afflictions");
                    injectionFailed = true;
                    return;
                }

                // 克隆
                GameObject newBarObj = UnityEngine.Object.Instantiate(templateBar.gameObject, templateBar.transform.parent);
                newBarObj.name = DizzinessConsts.CUSTOM_BAR_NAME;

                BarAffliction newBar = newBarObj.GetComponent<BarAffliction>();
                if (newBar == null)
                {
                    DizzinessConsts.Logger.LogError("Cloned GameObject has no BarAffliction component");
                    UnityEngine.Object.Destroy(newBarObj);
                    injectionFailed = true;
                    return;
                }

                // 设置图标（眩晕专用图标）
                if (DizzinessConsts.DizzinessIconSprite != null && newBar.icon != null)
                {
                    newBar.icon.sprite = DizzinessConsts.DizzinessIconSprite;
                    newBar.icon.color = Color.white;
                }

                // 设置颜色
                Image[] images = newBar.GetComponentsInChildren<Image>(true);
                foreach (Image img in images)
                {
                    // The icon keeps its own colour. Every other image, including inactive ones,
                    // takes the dizziness colour but keeps its original alpha, so transparent
                    // parts stay transparent.
                    if (newBar.icon != null && img == newBar.icon)
                        continue;
                    Color dizzColor = DizzinessConsts.DizzinessColor;
                      dizzColor.a = img.color.a;
                      img.color = dizzColor;
                }

                // 初始状态
                newBar.size = 0f;
                newBarObj.SetActive(false);

                // 添加到 afflictions
                FieldInfo fi = typeof(StaminaBar).GetField("afflictions", BindingFlags.Public | BindingFlags.Instance);
                if (fi == null)
                {
                    DizzinessConsts.Logger.LogError("StaminaBar.afflictions field not found");
                    UnityEngine.Object.Destroy(newBarObj);
                    injectionFailed = true;
                    return;
                }

                BarAffliction[] originalArray = (BarAffliction[])fi.GetValue(staminaBar);
                // Builds a new array one element longer with the bar at the end; 8 existing bars
                // become 9, with the new bar at index 8.
                BarAffliction[] newArray = new BarAffliction[originalArray.Length + 1];
                Array.Copy(originalArray, newArray, originalArray.Length);
                newArray[originalArray.Length] = newBar;
                fi.SetValue(staminaBar, newArray);

                injectedBar = newBar;
                DizzinessConsts.Logger.LogInfo($"Independent bar injected. New array size: {newArray.Length}");
            }
            catch (Exception ex)
            {
                DizzinessConsts.Logger.LogError($"Bar injection failed: {ex}");
                injectionFailed = true;
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(BarAffliction), nameof(BarAffliction.ChangeAffliction))]
    internal static class Dizziness_BarAffliction_ChangeAffliction_Patch
    {
        [HarmonyLib.HarmonyPrefix]
        private static bool Prefix(BarAffliction __instance, StaminaBar bar)
        {
            // Compares references with the injected bar; before injection injectedBar is null, so
            // every real bar passes through to the original.
            if (__instance != DizzinessBarInjector.injectedBar)
            {
                return true;  // 不是自己的bar，交给原版
            }

            Character observedCharacter = Character.observedCharacter;
            // Returning false skips the original method, leaving the bar at its previous size and
            // visibility.
            if (observedCharacter == null)
            {
                return false;
            }

            DizzinessTracker tracker = TrackerCache.Dizziness(observedCharacter);
            if (tracker == null)
            {
                return false;
            }

            float val = tracker.dizzinessValue;
            // The width is the full bar's width times dizziness; a bar 400 wide at 0.25 dizziness
            // gives 100.
            __instance.size = bar.fullBar.sizeDelta.x * val;

            if (val > 0.01f)
            {
                // Any value above 0.01 is widened to at least minAfflictionWidth, so small amounts
                // remain visible.
                if (__instance.size < bar.minAfflictionWidth)
                    __instance.size = bar.minAfflictionWidth;
                __instance.gameObject.SetActive(true);
            }
            else
            {
                __instance.gameObject.SetActive(false);
            }

            return false;  // 跳过原方法
        }
    }
}
