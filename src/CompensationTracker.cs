/*
 * Limits immediate compensation to 0.6 in total per window; a new window opens on the first
 * ResetWindow call more than 10 s after the current one began.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus
{
    public class CompensationTracker
    {
        /// <summary>
        /// Marks when the current window began, not the latest payout; the -10 lets a first call at
        /// any positive time open a window.
        /// </summary>
        public float LastCompensationTime { get; private set; } = -10f;
        public float CompensationAmountInWindow { get; private set; } = 0f;

        public void ResetWindow(float currentTime)
        {
            if (currentTime - LastCompensationTime > ScuttleConsts.COMPENSATION_WINDOW_SECONDS)
            {
                CompensationAmountInWindow = 0f;
                LastCompensationTime = currentTime;
            }
        }

        public bool CanCompensate(float amount)
        {
            return CompensationAmountInWindow + amount <= 0.6f;
        }

        public void AddCompensation(float amount)
        {
            CompensationAmountInWindow += amount;
        }
    }
}
