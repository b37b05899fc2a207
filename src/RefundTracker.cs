/*
 * Applies to final refunds the same windowed limit that the compensation tracker uses, 0.6 per
 * window of more than 10 s.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus
{
    public class RefundTracker
    {
        public float LastRefundTime { get; private set; } = -10f;
        public float RefundAmountInWindow { get; private set; } = 0f;

        public void ResetWindow(float currentTime)
        {
            if (currentTime - LastRefundTime > ScuttleConsts.REFUND_WINDOW_SECONDS)
            {
                RefundAmountInWindow = 0f;
                LastRefundTime = currentTime;
            }
        }

        public bool CanRefund(float amount)
        {
            // Example: with 0.5 already paid, a 0.15 refund is refused outright rather than paid
            // in part.
            return RefundAmountInWindow + amount <= ScuttleConsts.MAX_REFUND_PER_WINDOW;
        }

        public void AddRefund(float amount)
        {
            RefundAmountInWindow += amount;
        }
    }
}
