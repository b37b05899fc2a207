/*
 * Static per-character dictionaries, keyed by Photon view ID, that carry end times, stop reasons
 * and trackers from the stop patch to the next start patch.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;

namespace coopPlus
{
    public static class SharedState
    {
        public static Dictionary<int, float> LastClimbEndTime { get; } = new Dictionary<int, float>();
        public static Dictionary<int, string> LastStopReason { get; } = new Dictionary<int, string>();
        public static Dictionary<int, ReGrabTracker> Trackers { get; } = new Dictionary<int, ReGrabTracker>();
        public static Dictionary<int, CompensationTracker> CompensationTrackers { get; } = new Dictionary<int, CompensationTracker>();
    }
}
