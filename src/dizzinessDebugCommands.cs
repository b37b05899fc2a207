/*
 * Console diagnostics for dizziness. One command logs every item ID and name in the item database,
 * sorted by name. The other lowers the local player's dizziness by 0.5 to test reduction. Both log
 * an error and return early when the database, character or tracker is missing.
 */
using System;
using System.Linq;
using UnityEngine;
using Zorro.Core.CLI;
using Zorro.Core;

namespace coopPlus
{
    public static class DizzinessDebugCommands
    {
        [ConsoleCommand]
        public static void ListAllItemsWithIDs()
        {
            try
            {
                ItemDatabase db = SingletonAsset<ItemDatabase>.Instance;
                if (db?.itemLookup == null)
                {
                    DizzinessConsts.Logger.LogError("ItemDatabase not found!");
                    return;
                }

                DizzinessConsts.Logger.LogInfo($"=== ITEM DATABASE ({db.itemLookup.Count} items) ===");

                // Entries are ordered by item name rather than by key, so the log reads
                // alphabetically while each line still shows the numeric ID.
                foreach (var kvp in db.itemLookup.OrderBy(x => x.Value.name))
                {
                    DizzinessConsts.Logger.LogInfo($"ID: {kvp.Key} | Name: {kvp.Value.name}");
                }

                DizzinessConsts.Logger.LogInfo($"=== END OF ITEM DATABASE ({db.itemLookup.Count} items) ===");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, with no stack trace.
                DizzinessConsts.Logger.LogError($"ListAllItemsWithIDs failed: {ex.Message}");
            }
        }

        [ConsoleCommand]
        public static void TestDizzinessReduction()
        {
            Character c = Character.localCharacter;
            if (c == null) { DizzinessConsts.Logger.LogError("No local character!"); return; }

            var tracker = c.GetComponent<DizzinessTracker>();
            if (tracker == null) { DizzinessConsts.Logger.LogError("No DizzinessTracker!"); return; }

            float before = tracker.dizzinessValue;
            // The result is clamped at zero, so from 0.3 it becomes 0 rather than -0.2. The field
            // is written directly and no RPC is sent here. The tracker's own Update may send the
            // new value later if the change passes its sync threshold.
            tracker.dizzinessValue = Mathf.Max(0f, tracker.dizzinessValue - 0.5f);
            DizzinessConsts.Logger.LogInfo($"Test: Reduced dizziness from {before:F3} to {tracker.dizzinessValue:F3}");
        }
    }
}
