/*
 * Adds a fatigue bar to the stamina UI once. It copies the existing Crab affliction bar, gives the
 * copy the fatigue icon and orange colour, hides it, and appends it to StaminaBar.afflictions by
 * reflection. It can be called every frame: it returns quietly while the GUI is not ready, and
 * stops for good once it succeeds (injectedBar set) or fails (injectionFailed set).
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using BepInEx.Logging;

namespace coopPlus
{
    public static class FatigueBarInjector
    {
        public static BarAffliction injectedBar;
        private static bool injectionFailed = false;

        public static void TryInjectBar()
        {
            // Either flag ends all further attempts, so a failure is not retried.
            if (injectedBar != null || injectionFailed)
                return;

            try
            {
                if (GUIManager.instance == null)
                {
                    // The GUI is not ready yet. Returning without setting injectionFailed lets a
                    // later call try again.
                    return;
                }

                StaminaBar stamina = GUIManager.instance.bar;
                if (stamina == null || stamina.afflictions == null || stamina.afflictions.Length == 0)
                {
                    return;
                }

                // Use an existing affliction bar as the template
                BarAffliction afflTemplate = null;
                foreach (var aff in stamina.afflictions)
                {
                    // The first Crab-type bar is the template, so the new bar inherits its
                    // components and layout. If none is found, injection is marked failed.
                    if (aff != null && aff.afflictionType == CharacterAfflictions.STATUSTYPE.Crab)
                    {
                        afflTemplate = aff;
                        break;
                    }
                }

                if (afflTemplate == null)
                {
                    injectionFailed = true;
                    return;
                }

                // Clone the BarAffliction GameObject
                GameObject barGo = Object.Instantiate(afflTemplate.gameObject, afflTemplate.transform.parent);
                barGo.name = FatigueConsts.CUSTOM_BAR_NAME;

            BarAffliction barComp = barGo.GetComponent<BarAffliction>();
            if (barComp == null)
            {
                Object.Destroy(barGo);
                injectionFailed = true;
                return;
            }

            // Custom sprite
            if (FatigueConsts.FatigueIconSprite != null && barComp.icon != null)
            {
                barComp.icon.sprite = FatigueConsts.FatigueIconSprite;
                barComp.icon.color = Color.white;
            }

            // Custom colors
            var allImages = barComp.GetComponentsInChildren<Image>(true);
            foreach (var img in allImages)
            {
                // The icon is skipped so it keeps the white tint set above; every other image
                // takes the fatigue colour.
                if (barComp.icon != null && img == barComp.icon) continue;
                var col = FatigueConsts.FatigueColor;
                // Keeping each image's original alpha preserves the template's transparent and
                // faded parts.
                col.a = img.color.a;
                img.color = col;
            }

            // Start hidden
            barComp.size = 0f;
            barGo.SetActive(false);

            // Add to afflictions array
            var fieldInfo = typeof(StaminaBar).GetField("afflictions", BindingFlags.Public | BindingFlags.Instance);
            if (fieldInfo == null)
            {
                FatigueConsts.Logger.LogError("StaminaBar.afflictions field not found");
                Object.Destroy(barGo);
                injectionFailed = true;
                return;
            }

            var currentArray = (BarAffliction[])fieldInfo.GetValue(stamina);
            // Arrays have a fixed size, so a copy one longer is built with the new bar in the last
            // slot and written back in place of the old array.
            var newArray = new BarAffliction[currentArray.Length + 1];
            System.Array.Copy(currentArray, newArray, currentArray.Length);
            newArray[currentArray.Length] = barComp;
            fieldInfo.SetValue(stamina, newArray);

            // Set only after the array swap succeeds, so any earlier exit leaves injectedBar null.
            injectedBar = barComp;
            }
            catch (System.Exception ex)
            {
                FatigueConsts.Logger.LogError($"Bar injection failed: {ex}");
                injectionFailed = true;
            }
        }
    }
}
