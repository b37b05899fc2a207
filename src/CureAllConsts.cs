/*
 * Tuning constants for the item with ID 24: fatigue and exertion reductions and a base value for
 * an area fatigue reduction.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using Zorro.Core;

namespace coopPlus
{
    public static class CureAllConsts
    {
        public const int ITEM_ID = 24;

        // Fatigue reduction amount (15%)
        public const float FATIGUE_REDUCTION = 0.15f;

        // Exertion reduction amount
        public const float EXERTION_REDUCTION = 1.2f;

        // AOE fatigue reduction
        public const float AOE_FATIGUE_REDUCTION_BASE = 0.1f;
    }
}
