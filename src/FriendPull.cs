/*
 * Makes helping a climber easier and pays stamina for it, through Harmony patches on
 * CharacterGrabbing and Character. Reach distance grows by rewriting float constants in the IL of
 * Reach. The two-character TargetCanBeHelped gains a mutual-look requirement for climbing targets
 * and, when it returns true, throttled stamina rewards. The point overload accepts climbing
 * targets up to 1 m above the pull point, and CanGrab allows empty-handed grabs while climbing.
 * Each DragTowards call renews a 0.666 s window in StaminaFreezeManager, during which UseStamina
 * on that character is skipped.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace coopPlus
{
    /// <summary>
    /// Widens CharacterGrabbing.Reach: every literal 4f in the method becomes 6.3f.
    /// Literal 60f (the reach angle) is rewritten to the same value.
    /// </summary>
    [HarmonyPatch(typeof(CharacterGrabbing), nameof(CharacterGrabbing.Reach))]
    internal static class CharacterGrabbing_Reach_Range_Patch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Instructions are copied to a list so entries can be replaced by index; their count
            // and order never change.
            var list = new List<CodeInstruction>(instructions);

            for (int i = 0; i < list.Count; i++)
            {
                // Only float constants are considered. The cast below relies on Ldc_R4 operands
                // being boxed floats.
                if (list[i].opcode != System.Reflection.Emit.OpCodes.Ldc_R4)
                    continue;

                float operand = (float)list[i].operand;

                // 6.3 is about 1.58 times the original 4.
                if (Mathf.Approximately(operand, 4f))
                {
                    list[i] = new CodeInstruction(System.Reflection.Emit.OpCodes.Ldc_R4,
                                                    FriendPullConsts.PULL_RANGE);
                    if (FriendPullConsts.DebugMode)
                        UnityEngine.Debug.Log(
                            $"[coopPlus/FriendPull] Reach range 4 → {FriendPullConsts.PULL_RANGE}");
                }
                else if (Mathf.Approximately(operand, 60f))
                {
                    list[i] = new CodeInstruction(System.Reflection.Emit.OpCodes.Ldc_R4,
                                                    FriendPullConsts.PULL_ANGLE_DEGREES);
                    if (FriendPullConsts.DebugMode)
                        UnityEngine.Debug.Log(
                            $"[coopPlus/FriendPull] Reach angle 60 → {FriendPullConsts.PULL_ANGLE_DEGREES}");
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Adds a mutual-look gate to pull-up eligibility for climbing targets, and
    /// pays stamina rewards when the 2-arg overload returns true.
    ///
    /// Rewards are throttled per (helper, target) pair. An airborne helper pays a
    /// stamina penalty; when the target is more than 1.75 m below the helper, both
    /// receive a flat stamina bonus.
    /// </summary>
    [HarmonyPatch(typeof(CharacterGrabbing), nameof(CharacterGrabbing.TargetCanBeHelped),
                    new System.Type[] { typeof(Character), typeof(Character) })]
    internal static class CharacterGrabbing_TargetCanBeHelped_MutualLook_Patch
    {
        // Keyed by (helper view ID, target view ID), so A helping B and B helping A are throttled
        // separately. The value is the Time.time of the last reward.
        private static readonly Dictionary<(int, int), float> _lastPullRewardTimeByPair
            = new Dictionary<(int, int), float>();

        // The reward throttle is pruned every 30 seconds so the dictionary
        // doesn't grow unbounded across long sessions.
        private static float _lastPruneTime;

        // Returning true lets the game's own check run. Returning false with __result set skips it
        // and reports the target as not helpable.
        [HarmonyPrefix]
        private static bool Prefix(Character target, Character helper, ref bool __result)
        {
            // Self-help, missing characters or data, and non-climbing targets all fall through to
            // the game's check unchanged.
            if (target == helper) return true;
            if (target == null || helper == null) return true;
            if (target.data == null || helper.data == null) return true;
            if (!target.data.isClimbing) return true;

            // Helper must roughly face the target: 60° cone.
            float helperAngle = Vector3.Angle(helper.data.lookDirection, target.Center - helper.Center);
            // Vector3.Angle gives 0 to 180 degrees. Example: a helper looking 70° away fails here
            // even if the target looks straight back.
            if (helperAngle > FriendPullConsts.PULL_ANGLE_DEGREES)
            {
                __result = false;
                return false;
            }

            // Mutual gaze: target looks within 60° of helper.
            float targetAngle = Vector3.Angle(target.data.lookDirection, helper.Center - target.Center);
            if (targetAngle > FriendPullConsts.PULL_ANGLE_DEGREES)
            {
                __result = false;
                return false;
            }

            // Passing both gates does not force true; the game's check still decides.
            return true;
        }

        [HarmonyPostfix]
        private static void Postfix(Character target, Character helper, ref bool __result)
        {
            // Rewards follow only a true result, so a result set false by the gates pays nothing.
            if (!__result) return;
            if (target == null || helper == null) return;
            if (helper.data == null || target.data == null) return;
            if (helper.photonView == null || target.photonView == null) return;

            // Throttle per (helper, target) pair to at most one reward every 1.67 s.
            // Without this, the per-frame eligibility check would fire the
            // rewards continuously.
            float now = Time.time;
            var rewardPair = (helper.photonView.ViewID, target.photonView.ViewID);
            // Example: rewarded at t=10.0, a true result at t=11.0 returns here. At t=11.7 the
            // pair is rewarded again and the stamp moves to 11.7.
            if (_lastPullRewardTimeByPair.TryGetValue(rewardPair, out float lastReward)
                && now - lastReward < FriendPullConsts.PULL_DRAIN_COOLDOWN)
                return;
            // The stamp is set before the height check, so a window starts even when only the
            // airborne penalty, or nothing, is paid.
            _lastPullRewardTimeByPair[rewardPair] = now;

            if (!helper.data.isGrounded)
            {
                // An airborne helper pays this on every unthrottled window, independent of the
                // height check below.
                StaminaHelper.ApplyStaminaPenalty(helper, FriendPullConsts.PULL_STAMINA_COST);
            }

            // Example: a helper at Center y = 10.0 needs the target below 8.25, so a target at 8.5
            // gets no bonus.
            bool isDownwardDeltaY = target.Center.y < helper.Center.y - FriendPullConsts.PULL_UP_HEIGHT_THRESHOLD;

            // Only reward an actual pull-up (target lower than helper).
            if (!isDownwardDeltaY) return;

            // Flat reward for both helper and target.
            helper.AddExtraStamina(FriendPullConsts.PULLER_EXTRA_STAMINA_GAIN);

            // The target gets 0.023 against the helper's 0.015. Both calls pass through the
            // AddExtraStamina feed-multiplier prefix.
            target.AddExtraStamina(FriendPullConsts.PULLED_EXTRA_STAMINA_GAIN);

            if (FriendPullConsts.DebugMode)
                coopPlusPlugin.Logger.LogInfo(
                    $"[coopPlus/FriendPull] Pull-up: {helper.characterName} → {target.characterName} " +
                    $"(Δy={helper.Center.y - target.Center.y:F2}m, " +
                    $"helper +{FriendPullConsts.PULLER_EXTRA_STAMINA_GAIN:F2}, " +
                    $"target +{FriendPullConsts.PULLED_EXTRA_STAMINA_GAIN:F2})");

            // Opportunistic prune every 30 seconds so the throttle map stays small.
            if (now - _lastPruneTime > 30f)
            {
                // This prune sits after the height check's early return, so it runs only when a
                // pull-up bonus is paid.
                _lastPruneTime = now;
                PruneStaleRewards(now);
            }
        }

        private static void PruneStaleRewards(float now)
        {
            if (_lastPullRewardTimeByPair.Count == 0) return;
            // 16.7 s is ten times the 1.67 s throttle, so dropping an entry never changes whether
            // a pair can be rewarded.
            float maxAge = 16.7f;
            // The list is allocated only when something is stale. Keys are removed after
            // enumeration because the dictionary cannot change while being iterated.
            List<(int, int)> removeKeys = null;
            foreach (var kv in _lastPullRewardTimeByPair)
            {
                if (now - kv.Value > maxAge)
                {
                    removeKeys ??= new List<(int, int)>();
                    removeKeys.Add(kv.Key);
                }
            }
            if (removeKeys == null) return;
            foreach (var k in removeKeys) _lastPullRewardTimeByPair.Remove(k);
        }
    }

    /// <summary>
    /// Second TargetCanBeHelped overload: when the target is climbing, also allow
    /// help while the target is less than 1 m above the pull target.
    /// </summary>
    [HarmonyPatch(typeof(CharacterGrabbing), nameof(CharacterGrabbing.TargetCanBeHelped),
                    new System.Type[] { typeof(Character), typeof(UnityEngine.Vector3) })]
    internal static class CharacterGrabbing_TargetCanBeHelped_VerticalLimit_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Character target, UnityEngine.Vector3 pullTarget, ref bool __result)
        {
            // Only turns false into true; a true result is never revoked.
            if (__result) return;
            if (target == null || target.data == null) return;
            // Only relax this overload for an actually-climbing target.
            // Non-climbing targets keep the vanilla result.
            if (!target.data.isClimbing) return;
            // Example: with pullTarget y = 5.0, a climbing target whose Center y is below 6.0 is
            // accepted, including every target below the pull point.
            if (target.Center.y < pullTarget.y + FriendPullConsts.PULL_VERTICAL_LIMIT)
                __result = true;
        }
    }

    /// <summary>
    /// Force scaling hook for DragTowards. The high and base multipliers are
    /// both 1, so the force is left unchanged.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.DragTowards))]
    internal static class Character_DragTowards_Force_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance, UnityEngine.Vector3 target, ref float force)
        {
            // Skip when the multipliers are equal.
            if (UnityEngine.Mathf.Approximately(FriendPullConsts.PULL_FORCE_MULTIPLIER, 1f)) return;
            force *= FriendPullConsts.PULL_FORCE_MULTIPLIER;
        }
    }

    /// <summary>
    /// Refreshes the stamina-drain protection on the character being dragged.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.DragTowards))]
    internal static class Character_DragTowards_TrackPull_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance)
        {
            // Runs on every DragTowards call, so continuous dragging keeps pushing the protection
            // window forward.
            StaminaFreezeManager.ProtectCharacter(__instance);
        }
    }

    /// <summary>
    /// Skips UseStamina while the character is protected, i.e. shortly
    /// after each DragTowards iteration.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.UseStamina))]
    internal static class Character_UseStamina_BlockStamina_Patch
    {
        [HarmonyPrefix]
        private static bool Prefix(Character __instance)
        {
            // Returning false makes Harmony skip UseStamina, so a protected character spends no
            // stamina during the window.
            return !StaminaFreezeManager.IsProtected(__instance);
        }
    }

    /// <summary>
    /// Allows grabbing while climbing with empty hands, as long as the character
    /// is not on a rope or vine.
    /// </summary>
    [HarmonyPatch(typeof(CharacterGrabbing), nameof(CharacterGrabbing.CanGrab))]
    internal static class CharacterGrabbing_CanGrab_AllowWhileClimbing_Patch
    {
        /// <summary>
        /// The accessor for the private character field is built once and reused on every call.
        /// </summary>
        private static readonly AccessTools.FieldRef<CharacterGrabbing, Character> CharacterRef =
            HarmonyLib.AccessTools.FieldRefAccess<CharacterGrabbing, Character>("character");

        [HarmonyPostfix]
        private static void Postfix(CharacterGrabbing __instance, ref bool __result)
        {
            // Only a false result is reconsidered; this postfix can allow a grab but never block
            // one.
            if (__result) return;

            var character = CharacterRef(__instance);
            if (character == null) return;

            var data = character.data;
            if (data == null) return;

            if (data.currentItem != null) return;  // item-in-hand → not allowed
            if (data.isRopeClimbing) return;        // climbing a rope while reaching → not allowed
            if (data.isVineClimbing) return;        // climbing a vine while reaching → not allowed

            // A character that is not climbing keeps the original false.
            if (!data.isClimbing) return;

            __result = true;
        }
    }

    /// <summary>
    /// Holds a transient stamina-drain protection lasting 0.666 s from the
    /// last ProtectCharacter call.
    /// </summary>
    public static class StaminaFreezeManager
    {
        /// <summary>
        /// Keys are Character objects. Entries remain until Update drops them, but IsProtected also
        /// checks the time, so an expired entry never counts as protected.
        /// </summary>
        private static readonly Dictionary<Character, float> _protectUntil
            = new Dictionary<Character, float>();
        /// <summary>
        /// A reused scratch list, so Update can remove keys after enumerating without allocating
        /// each call.
        /// </summary>
        private static readonly List<Character> _expired = new List<Character>();

        public static void ProtectCharacter(Character c)
        {
            if (c == null) return;
            // Example: a call at t=3.0 protects through t=3.666, and because of <= a check at
            // exactly 3.666 is still protected.
            _protectUntil[c] = Time.time + FriendPullConsts.STAMINA_FREEZE_COOLDOWN;
        }

        public static bool IsProtected(Character c)
        {
            if (c == null) return false;
            return _protectUntil.TryGetValue(c, out float t) && Time.time <= t;
        }

        /// <summary>Drops expired protections.</summary>
        public static void Update()
        {
            if (_protectUntil.Count == 0) return;
            float now = Time.time;
            foreach (var kv in _protectUntil)
                if (now > kv.Value) _expired.Add(kv.Key);
            if (_expired.Count == 0) return;
            foreach (var c in _expired) _protectUntil.Remove(c);
            _expired.Clear();
        }
    }
}
