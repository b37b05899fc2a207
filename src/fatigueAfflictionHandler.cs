/*
 * Suspends fatigue while the FasterBoi affliction is active on the local character. On apply, it
 * saves current fatigue under the Photon view ID and sets fatigue to 0. On removal, it writes back
 * the saved value plus a stored bonus, capped at 1, or only the saved value if the character is
 * invincible at that moment. The entry is deleted on restore, and IsFatigueBlocked reports whether
 * an entry exists.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using Photon.Pun;
using Peak.Afflictions;
using UnityEngine;

namespace coopPlus
{
    public static class FatigueAfflictionHandler
    {
        /// <summary>
        /// The key is the Photon view ID. A second FasterBoi apply before removal keeps the first
        /// entry, so the fatigue saved before the first boost is what returns.
        /// </summary>
        private static Dictionary<int, AfflictionData> activeAfflictions = new Dictionary<int, AfflictionData>();

        private class AfflictionData
        {
            public Affliction.AfflictionType type;
            public float cachedFatigue;
            /// <summary>
            /// This is set to 0 on creation and added to the cached value in the non-invincible
            /// restore.
            /// </summary>
            public float bonusFatigueOnEnd;
            public bool fatigueBlocked = false;
        }

        public static void OnAfflictionApplied(Character character, Affliction affliction)
        {
            if (character == null || !character.IsLocal) return;

            FatigueTracker tracker = character.GetComponent<FatigueTracker>();
            if (tracker == null) return;

            // The view ID is the dictionary key.
            int viewID = character.photonView.ViewID;

            // Only FasterBoi is tracked; any other affliction returns before anything changes.
            if (!(affliction is Affliction_FasterBoi)) return;
                AfflictionData data = new AfflictionData
                {
                    type          = Affliction.AfflictionType.FasterBoi,
                    cachedFatigue = tracker.fatigueValue,
                    bonusFatigueOnEnd = 0f,
                    fatigueBlocked = true
                };

                activeAfflictions.TryAdd(viewID, data);
                // Fatigue reads 0 for the whole boost; the saved value returns on removal.
                tracker.fatigueValue = 0f;
        }

        private static bool IsInvincible(Character character)
        {
            Affliction unused;
            if (character == null || character.refs?.afflictions == null)
                return false;

            if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Invincibility, out unused))
                return true;

            if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.ScoutEffigy, out unused))
                return true;

            return false;
        }

        public static void OnAfflictionRemoved(Character character, Affliction affliction)
        {
            if (character == null || !character.IsLocal)
                return;

            FatigueTracker tracker = character.GetComponent<FatigueTracker>();
            if (tracker == null)
                return;

            int viewID = character.photonView.ViewID;

            AfflictionData data;
            // All three must hold: an entry exists for this view, it was recorded as FasterBoi,
            // and the removed affliction is also FasterBoi.
            if (activeAfflictions.TryGetValue(viewID, out data)
                && data.type == Affliction.AfflictionType.FasterBoi
                && affliction is Affliction_FasterBoi)
            {
                float newFatigue;

                // Invincibility is checked when the boost ends, not while it was running.
                if (IsInvincible(character))
                {
                    // Invincibility fully protected: back to old value
                    newFatigue = data.cachedFatigue;
                }
                else
                {
                    // Normal case: add the bonus fatigue gained during Fasterboi
                    newFatigue = data.cachedFatigue + data.bonusFatigueOnEnd;
                }

                // The restored value is capped at 1, and the entry is then removed, ending the
                // block.
                tracker.fatigueValue = Mathf.Min(1f, newFatigue);
                activeAfflictions.Remove(viewID);
            }
        }

        public static bool IsFatigueBlocked(Character character)
        {
            if (character == null) return false;
            // Any stored entry counts as blocked, and entries are only created for local
            // characters.
            int viewID = character.photonView.ViewID;
            return activeAfflictions.ContainsKey(viewID);
        }
    }
}
