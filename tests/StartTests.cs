/*
 * Checks that entering a level leaves the plugin fully started. Every type carrying HarmonyPatch
 * must have at least one prefix, postfix or transpiler owned by the mod's GUID. Both status icons
 * must load at 64×64, the guidebook prefab must be found under its key with or without the
 * "0_Items/" prefix, and both custom affliction bars must sit in the GUI bar.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoaderStartsThePluginWithEveryPatchIconsBundleAndBars()
        {
            Host.EnterLevel();

            // A patch class counts as applied if any one of its methods is registered as a prefix,
            // postfix or transpiler under MOD_GUID; finalizers are not gathered.
            var applied = Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers))
                .Where(patch => patch.owner == coopPlusPlugin.MOD_GUID)
                .Select(patch => patch.PatchMethod.DeclaringType)
                .ToHashSet();
            // Passing false to IsDefined finds only types carrying the attribute directly, and the
            // fixed count of 49 must change whenever a patch class is added or removed.
            var patchClasses = typeof(coopPlusPlugin).Assembly.GetTypes()
                .Where(t => t.IsDefined(typeof(HarmonyPatch), false)).ToList();
            Assert.Equal(49, patchClasses.Count);
            Assert.All(patchClasses, t => Assert.Contains(t, applied));

            Assert.Equal((64, 64), (FatigueConsts.FatigueIconSprite.texture.width, FatigueConsts.FatigueIconSprite.texture.height));
            Assert.Equal((64, 64), (DizzinessConsts.DizzinessIconSprite.texture.width, DizzinessConsts.DizzinessIconSprite.texture.height));

            Assert.True(AssetLoader.TryGetAsset(AssetLoader.GUIDEBOOK_COOP_KEY, out GameObject prefab));
            Assert.True(AssetLoader.TryGetAsset("0_Items/" + AssetLoader.GUIDEBOOK_COOP_KEY, out GameObject prefixed));
            Assert.Same(prefab, prefixed);

            var bars = GUIManager.instance.bar.afflictions.Select(b => b.name).ToList();
            Assert.Contains(FatigueConsts.CUSTOM_BAR_NAME, bars);
            Assert.Contains(DizzinessConsts.CUSTOM_BAR_NAME, bars);
        }
    }
}
