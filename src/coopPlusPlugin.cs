/*
 * Boots the mod and drives its per-frame work. Awake does several things in order: it stores the
 * plugin and its logger in statics, hands the logger and the debug flag to each feature's
 * constants class, and loads the icons and the guidebook. It then swaps in a custom Photon prefab
 * pool and applies every Harmony patch in the assembly, logging each patched method. Each frame,
 * Update first makes sure the trackers are attached whenever the local character object changes.
 * It then retries both bar injections and ticks the shared stamina-freeze and huddle cleanup work.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;

namespace coopPlus
{
    [BepInPlugin(MOD_GUID, MOD_NAME, MOD_VERSION)]
    public class coopPlusPlugin : BaseUnityPlugin
    {
        public const string MOD_GUID = "examplemaker.coopPlus";
        public const string MOD_NAME = "coopPlus";
        public const string MOD_VERSION = "1.2.4";

        /// <summary>
        /// Copied into each feature's static DebugMode in Awake, so every feature starts with the
        /// same flag.
        /// </summary>
        private const bool DebugMode = false;

        public static coopPlusPlugin Instance;
        /// <summary>
        /// Hides BaseUnityPlugin.Logger so static code can log through it; it stays null until
        /// Awake assigns it.
        /// </summary>
        public static new ManualLogSource Logger;

        /// <summary>
        /// Last character passed to EnsureLocalTrackers, so the component lookups run again only
        /// when Character.localCharacter refers to a different object.
        /// </summary>
        private Character _trackersCheckedFor;

        // 本地角色缺少跟踪器时补挂
        private static void EnsureLocalTrackers(Character local)
        {
            // Companion components are added only alongside a newly added tracker, and each one is
            // checked first so it is never duplicated.
            if (local.GetComponent<FatigueTracker>() == null)
            {
                local.gameObject.AddComponent<FatigueTracker>();
                if (local.GetComponent<FatigueRpcReceiver>() == null)
                    local.gameObject.AddComponent<FatigueRpcReceiver>();
                Logger.LogInfo("FatigueTracker attached (fallback).");
            }

            if (local.GetComponent<DizzinessTracker>() == null)
            {
                local.gameObject.AddComponent<DizzinessTracker>();
                if (local.GetComponent<DizzinessRpcReceiver>() == null)
                    local.gameObject.AddComponent<DizzinessRpcReceiver>();
                if (local.GetComponent<DizzinessControlModifier>() == null)
                    local.gameObject.AddComponent<DizzinessControlModifier>();
                Logger.LogInfo("DizzinessTracker attached (fallback).");
            }
        }

        private void Awake()
        {
            Instance = this;
            Logger = base.Logger;

            // Logger has to be assigned before LoadIconSprite, whose warning and error paths log
            // through it.
            FatigueConsts.Logger = Logger;
            FatigueConsts.DebugMode = DebugMode;
            FatigueConsts.LoadIconSprite();

            DizzinessConsts.Logger = Logger;
            DizzinessConsts.DebugMode = DebugMode;
            DizzinessConsts.LoadIconSprite();

            NapberryConsts.DebugMode = DebugMode;
            CursedSkullConsts.DebugMode = DebugMode;
            FaerieLanternConsts.DebugMode = DebugMode;

            FeedingConsts.Logger = Logger;
            FeedingConsts.DebugMode = DebugMode;

            FriendPullConsts.DebugMode = DebugMode;

            HuddleUpConsts.Logger = Logger;
            HuddleUpConsts.DebugMode = DebugMode;

            ScuttleConsts.Logger = Logger;
            ScuttleConsts.DebugMode = DebugMode;

            AssetLoader.LoadGuidebook();
            // Set during load so that Photon resolves network-instantiated prefabs through
            // BundleAwarePool.
            PhotonNetwork.PrefabPool = new BundleAwarePool();

            try
            {
                var harmony = new Harmony(MOD_GUID);
                // Picks up every HarmonyPatch class in this assembly; an exception is logged in
                // the catch below rather than rethrown, so the plugin keeps running.
                harmony.PatchAll(Assembly.GetExecutingAssembly());
                foreach (MethodBase method in harmony.GetPatchedMethods())
                {
                    Logger.LogInfo("Patched: " + method.DeclaringType?.Name + "." + method.Name);
                }
                Logger.LogInfo($"[{MOD_NAME} {MOD_VERSION}] Loaded.");
            }
            catch (Exception ex)
            {
                Logger.LogError($"Harmony patch failed: {ex}");
            }
        }

        private void Update()
        {
            Character local = Character.localCharacter;
            // Unity's overloaded != makes a destroyed character count as null, so nothing is
            // attached to it.
            if (local != null && local != _trackersCheckedFor)
            {
                EnsureLocalTrackers(local);
                _trackersCheckedFor = local;
            }

            // Both injectors return at once after they have succeeded or latched a failure; until
            // the HUD exists they return early and try again next frame.
            FatigueBarInjector.TryInjectBar();
            DizzinessBarInjector.TryInjectBar();
            StaminaFreezeManager.Update();
            HuddleUpState.CleanupIfDue();
        }
    }
}
