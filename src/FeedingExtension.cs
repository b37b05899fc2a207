/*
 * Raises stamina from feeding through Harmony patches that share a map of feed-start times, keyed
 * by Photon owner actor number. StartFeed stamps the receiver's actor. The next positive
 * AddExtraStamina for that actor within one second is multiplied by 1.26, and that call consumes
 * the stamp. EndFeed removes stamps for the giver's receivers. Separately, the local receiver of
 * GetFedItemRPC gets a flat 0.05, and the local holder finishing a secondary cast gets 0.025.
 * Those flat bonuses also go through AddExtraStamina, so they pass the multiplier check like any
 * other gain.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace coopPlus
{
    // Multiplier + Flat bonuses for fed food through the AddExtraStamina method.

    /// <summary>
    /// Multiplies ONLY the next AddExtraStamina call on the eater.
    /// Uses a time-window check: the multiplier is applied only if
    /// the character was marked as fed within 1 second,
    /// so unrelated stamina gains are unaffected.
    /// </summary>
    [HarmonyPatch(typeof(Character), "AddExtraStamina")]
    internal static class AddExtraStamina_Multiplier_Patch
    {
        /// <summary>
        /// Value is the Time.time of the last feed start for that owner actor number.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, float> feedTimes
            = new System.Collections.Generic.Dictionary<int, float>();

        /// <summary>
        /// Mark this character as having just been fed (called from the StartFeed patch).
        /// This sets a window during which the next AddExtraStamina call is treated
        /// as coming from the feed.
        /// </summary>
        public static void MarkAsFed(int actorID)
        {
            // Pruning runs before each insert and does nothing until the map holds more than 8
            // entries.
            PruneStale();
            // A repeated feed on the same actor overwrites the earlier stamp, so the one-second
            // window restarts from this call.
            feedTimes[actorID] = Time.time;
            if (FeedingConsts.DebugMode)
                FeedingConsts.Logger?.LogInfo($"[coopPlus/Feeding] Marked character {actorID} as fed");
        }

        /// <summary>
        /// Clear the fed window if feeding was cancelled.  Called from
        /// the GameUtils.EndFeed patch.
        /// </summary>
        public static void UnmarkFed(int actorID)
        {
            // Remove returns false when no mark existed, so the log fires only for a window that
            // was really cleared.
            if (feedTimes.Remove(actorID) && FeedingConsts.DebugMode)
                FeedingConsts.Logger?.LogInfo($"[coopPlus/Feeding] Unmarked character {actorID} (feed cancelled)");
        }

        [HarmonyPrefix]
        private static void Prefix(Character __instance, ref float add)
        {
            // Zero and negative amounts pass unchanged and leave any mark in place for a later
            // positive call.
            if (add <= 0f) return;
            int actorID = __instance.photonView.OwnerActorNr;

            // Example: marked at t=10.0, a call at t=10.8 gives 0.8 ≤ 1, so 0.2 becomes 0.252. A
            // call at t=11.2 passes unchanged and leaves the old mark for pruning.
            if (feedTimes.TryGetValue(actorID, out float t)
                && Time.time - t <= FeedingConsts.FED_WINDOW)
            {
                float original = add;
                add *= FeedingConsts.EXTRA_STAMINA_MULTIPLIER;
                if (FeedingConsts.DebugMode)
                    FeedingConsts.Logger?.LogInfo(
                        $"[coopPlus/Feeding] {__instance.characterName} fed! Extra stamina: {original:F2} → {add:F2}");
                // Removing the mark limits the multiplier to a single call per stamp.
                feedTimes.Remove(actorID);
            }
        }

        private static void PruneStale()
        {
            // Entries older than 2 s are dropped. Keys are collected first because a Dictionary
            // cannot be modified while it is being enumerated.
            if (feedTimes.Count <= 8) return;
            var stale = new System.Collections.Generic.List<int>();
            foreach (var kv in feedTimes)
                if (Time.time - kv.Value > 2f)
                    stale.Add(kv.Key);
            foreach (int k in stale) feedTimes.Remove(k);
        }
    }

    // receive the flat bonus when fed, by listening to Character.GetFedItemRPC
    [HarmonyPatch(typeof(Character), nameof(Character.GetFedItemRPC))]
    internal static class Character_GetFedItemRPC_ReceiverFlatBonus_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Character __instance)
        {
            if (__instance == null || __instance.data == null) return;
            // Only the copy of the character that this client controls receives the bonus; other
            // clients' copies skip it.
            if (!__instance.IsLocal) return;

            __instance.AddExtraStamina(FeedingConsts.FLAT_EXTRA_STAMINA_BONUS);

            if (FeedingConsts.DebugMode)
                FeedingConsts.Logger?.LogInfo($"[coopPlus/Feeding] Receiver flat bonus: {__instance.characterName} "
                    + $"+{FeedingConsts.FLAT_EXTRA_STAMINA_BONUS:F2} stamina");
        }
    }

    // Flat bonus for the holder when a secondary cast finishes
    [HarmonyPatch(typeof(Item), nameof(Item.FinishCastSecondary))]
    internal static class Item_FinishCastSecondary_GiverFlatBonus_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Item __instance)
        {
            Character giver = __instance.holderCharacter;
            if (giver == null || giver.data == null) return;

            // No item or target check is made, so every secondary cast finished by a local holder
            // pays 0.025.
            if (!giver.IsLocal) return;

            giver.AddExtraStamina(FeedingConsts.GIVER_FLAT_EXTRA_STAMINA_BONUS);

            if (FeedingConsts.DebugMode)
                FeedingConsts.Logger?.LogInfo($"[coopPlus/Feeding] Giver flat bonus: {giver.characterName} "
                    + $"+{FeedingConsts.GIVER_FLAT_EXTRA_STAMINA_BONUS:F2} stamina");
        }
    }

    /// <summary>
    /// Clear the fed window if EndFeed is called (feeding cancelled).
    /// Gated by the receiver's actor ID.
    /// </summary>
    [HarmonyPatch(typeof(GameUtils), "EndFeed")]
    internal static class GameUtils_EndFeed_ClearStaleMark_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(GameUtils __instance, int giverID)
        {
            // As a prefix, this reads feedData before EndFeed's own handling runs.
            if (__instance.feedData == null) return;
            foreach (var d in __instance.feedData)
            {
                // Every entry for this giver is handled, so a giver with several receivers clears
                // all their marks. Receivers whose Photon ID resolves to no character are skipped.
                if (d.giverID != giverID) continue;
                if (Character.GetCharacterWithPhotonID(d.receiverID, out var receiver)
                    && receiver.photonView != null)
                {
                    // Uses the owner actor number, the same key MarkAsFed stores and
                    // AddExtraStamina looks up.
                    AddExtraStamina_Multiplier_Patch.UnmarkFed(receiver.photonView.OwnerActorNr);
                }
            }
        }
    }

    // Feed started - marks the receiver and logs when the feed begins

    [HarmonyPatch(typeof(GameUtils), "StartFeed")]
    internal static class GameUtils_StartFeed_Patch
    {
        /// <summary>
        /// This prefix returns void, so StartFeed always runs; it only stamps the receiver.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(int giverID, int receiverID, ushort itemID, float totalItemTime)
        {
            // Mark the receiver as having just been fed so the upcoming
            // AddExtraStamina_Multiplier_Patch knows this AddExtraStamina call is legit.
            if (!Character.GetCharacterWithPhotonID(receiverID, out var receiver)) return;
            if (receiver.photonView == null) return;
            // The one-second window for the multiplier counts from this call.
            AddExtraStamina_Multiplier_Patch.MarkAsFed(receiver.photonView.OwnerActorNr);

            // The giver is looked up only with debug on, and a failed lookup just skips the log
            // line.
            if (FeedingConsts.DebugMode)
                if (Character.GetCharacterWithPhotonID(giverID, out var giver))
                {
                    FeedingConsts.Logger?.LogInfo(
                        $"[coopPlus/Feeding] Feed started: {giver.characterName} → {receiver.characterName} (item {itemID})");
                }
        }
    }

}
