/*
 * Maps a character's Unity instance ID to its fatigue and dizziness trackers, so patches can reach
 * them without GetComponent calls. Register fills one slot of an entry, creating the entry on
 * first use. Unregister clears a slot and drops the entry once both slots are empty. Lookups take
 * a Character and key on its GetInstanceID.
 */
using System.Collections.Generic;

namespace coopPlus
{
    // 按角色实例 ID 缓存疲劳和眩晕跟踪器
    public static class TrackerCache
    {
        /// <summary>
        /// One slot per tracker type; either slot can be null while the other is set.
        /// </summary>
        private sealed class Entry
        {
            public FatigueTracker Fatigue;
            public DizzinessTracker Dizziness;
        }

        private static readonly Dictionary<int, Entry> _map = new Dictionary<int, Entry>();

        /// <summary>
        /// Creates the entry on demand, so either Register overload can run first.
        /// </summary>
        private static Entry GetOrAdd(int id)
        {
            if (!_map.TryGetValue(id, out Entry entry))
            {
                entry = new Entry();
                _map[id] = entry;
            }
            return entry;
        }

        /// <summary>
        /// Overwrites any tracker already stored in that slot for the ID.
        /// </summary>
        internal static void Register(int characterId, FatigueTracker t) => GetOrAdd(characterId).Fatigue = t;

        internal static void Register(int characterId, DizzinessTracker t) => GetOrAdd(characterId).Dizziness = t;

        internal static void Unregister(int characterId, FatigueTracker t)
        {
            if (!_map.TryGetValue(characterId, out Entry entry))
                return;

            // Clears the slot only if it holds this exact instance, so a stale tracker
            // unregistering cannot wipe a newer one stored under the same ID.
            if (ReferenceEquals(entry.Fatigue, t))
                entry.Fatigue = null;

            // ReferenceEquals bypasses Unity's null overload, so a destroyed tracker that never
            // unregistered still keeps the entry alive.
            if (ReferenceEquals(entry.Fatigue, null) && ReferenceEquals(entry.Dizziness, null))
                _map.Remove(characterId);
        }

        internal static void Unregister(int characterId, DizzinessTracker t)
        {
            if (!_map.TryGetValue(characterId, out Entry entry))
                return;

            if (ReferenceEquals(entry.Dizziness, t))
                entry.Dizziness = null;

            if (ReferenceEquals(entry.Fatigue, null) && ReferenceEquals(entry.Dizziness, null))
                _map.Remove(characterId);
        }

        public static FatigueTracker Fatigue(Character c)
        {
            // Only a truly null reference returns early here; Unity's destroyed-object check is
            // not applied.
            if (ReferenceEquals(c, null))
                return null;

            return _map.TryGetValue(c.GetInstanceID(), out Entry entry) ? entry.Fatigue : null;
        }

        public static DizzinessTracker Dizziness(Character c)
        {
            if (ReferenceEquals(c, null))
                return null;

            return _map.TryGetValue(c.GetInstanceID(), out Entry entry) ? entry.Dizziness : null;
        }

        /// <summary>
        /// Returns true whenever an entry exists, even if one of the two outputs is null, so
        /// callers must still null-check each one.
        /// </summary>
        public static bool TryGet(Character c, out FatigueTracker fatigue, out DizzinessTracker dizziness)
        {
            fatigue = null;
            dizziness = null;

            if (ReferenceEquals(c, null) || !_map.TryGetValue(c.GetInstanceID(), out Entry entry))
                return false;

            fatigue = entry.Fatigue;
            dizziness = entry.Dizziness;
            return true;
        }
    }
}
