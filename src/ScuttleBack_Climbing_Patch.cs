/*
 * Detects quick wall re-grabs by the local player and adjusts stamina for them. The stop prefix
 * records, per Photon view ID in SharedState, when a climb ended and why; the start prefix reads
 * this on the next grab. A grab within 0.6 s of a MOUSE1 stop extends a chain, and the second and
 * later links in that chain cost stamina. A quick grab after any other non-legitimate stop is
 * treated as forced. It is refunded at once by pitch, then again at its own stop for any drain
 * above the expected rate.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus
{
    [HarmonyPatch(typeof(CharacterClimbing), "StartClimbRpc")]
    static class Scuttle_CharacterClimbing_StartClimbRpc_Patch
    {
        private static void LogDebug(string msg)
        {
            if (ScuttleConsts.DebugMode)
                ScuttleConsts.Logger?.LogInfo(msg);
        }

        private static void LogWarning(string msg)
        {
            ScuttleConsts.Logger?.LogWarning(msg);
        }

        /// <summary>
        /// Creates the tracker on first use, so every later lookup for this view ID returns the
        /// same instance.
        /// </summary>
        private static ReGrabTracker GetTracker(Character character)
        {
            var viewId = character.photonView.ViewID;
            if (!SharedState.Trackers.ContainsKey(viewId))
                SharedState.Trackers[viewId] = new ReGrabTracker();
            return SharedState.Trackers[viewId];
        }

        /// <summary>
        /// Compensation trackers live in their own dictionary, separate from each tracker's refund
        /// window.
        /// </summary>
        private static CompensationTracker GetCompensationTracker(Character character)
        {
            var viewId = character.photonView.ViewID;
            if (!SharedState.CompensationTrackers.ContainsKey(viewId))
                SharedState.CompensationTrackers[viewId] = new CompensationTracker();
            return SharedState.CompensationTrackers[viewId];
        }

        static void Prefix(CharacterClimbing __instance, Vector3 climbPos, Vector3 climbNormal)
        {
            var character = __instance.GetComponent<Character>();
            if (character == null || !character.IsLocal) return;

            var tracker = GetTracker(character);
            var viewId = character.photonView.ViewID;
            var currentTime = Time.time;
            var currentStamina = character.data.currentStamina;
            var extraStamina = character.data.extraStamina;

            // Recorded before any early return, so the stop patch always has this climb's start
            // time and stamina.
            tracker.StartNewClimb(currentTime, currentStamina, extraStamina);

            // A stored end time of 0 means no previous climb, which is why resets write 0 here; a
            // missing entry is treated the same way.
            var lastClimbEndTime = SharedState.LastClimbEndTime.ContainsKey(viewId) ? SharedState.LastClimbEndTime[viewId] : 0f;
            bool hasLastClimb = lastClimbEndTime > 0f;
            float timeSinceLastClimb = hasLastClimb ? currentTime - lastClimbEndTime : 999f;
            // Example: a stop at 12.0 s and a grab at 12.4 s give 0.4 s, which is consecutive; a
            // grab at 12.7 s is not.
            bool isConsecutiveClimb = hasLastClimb && timeSinceLastClimb < 0.6f;

            var lastReason = SharedState.LastStopReason.ContainsKey(viewId) ? SharedState.LastStopReason[viewId] : "";
            // The stop patch writes LANDED or VAULT for grounded and vaulting stops, so any grab
            // after those starts clean whatever the timing.
            if (lastReason == "LEGITIMATE_STOP" || lastReason == "LANDED" || lastReason == "VAULT")
            {
                LogDebug(
                    $"LAST STOP WAS LEGITIMATE ({lastReason}) - Starting fresh climb"
                );
                tracker.Reset();
                SharedState.LastClimbEndTime[viewId] = 0f;
                return;
            }

            if (isConsecutiveClimb)
            {
                var delayMs = timeSinceLastClimb * 1000f;

                // ONLY penalize/reward if last stop was MOUSE1 (voluntary release)
                bool wasMouse1Stop = lastReason == "MOUSE1";

                if (wasMouse1Stop)
                {
                    // The count is increased before it is tested, so the first MOUSE1 re-grab is
                    // number 1 and free, and the second is the first penalised.
                    tracker.RegisterReGrab(currentTime);
                    var reGrabs = tracker.ConsecutiveReGrabs;

                    if (reGrabs >= ScuttleConsts.PENALTY_START_AT)
                    {
                        // Example: re-grab 2 costs 0.15, re-grab 3 costs 0.225, and re-grab 4 or
                        // later is capped at 0.3.
                        var penaltyMultiplier = Mathf.Min(1.0f + (reGrabs - ScuttleConsts.PENALTY_START_AT) * ScuttleConsts.REGRAB_PENALTY_MULTIPLIER, ScuttleConsts.MAX_REGRAB_PENALTY_MULTIPLIER);
                        var penaltyAmount = ScuttleConsts.REGRAB_PENALTY * penaltyMultiplier;

                        StaminaHelper.ApplyStaminaPenalty(character, penaltyAmount);

                        LogWarning(
                            $"PENALTY #{reGrabs}: -{penaltyAmount:F2} stamina (re-grab after {delayMs:F0}ms)"
                        );
                    }
                    else
                    {
                        LogDebug(
                            $"RE-GRAB #{reGrabs}: FREE (wall switch) - {delayMs:F0}ms after MOUSE1 release"
                        );
                    }
                    // MOUSE1 re-grabs never reach the forced-re-grab handling below.
                    return;
                }

                if (tracker.ConsecutiveReGrabs > 0)
                {
                    LogDebug("RE-GRAB CHAIN RESET: Previous stop was " + lastReason);
                    tracker.Reset();
                }

                // A quick grab after a stop that was neither MOUSE1 nor legitimate is marked
                // forced; the stop patch reads this flag when deciding the final refund.
                tracker.CurrentClimbIsForcedReGrab = true;

                var pitch = character.data.lookValues.y;
                LogDebug(
                    $"FORCED RE-GRAB DETECTED: Pitch={pitch:F1}°, lastReason={lastReason}, timeSinceStop={delayMs:F0}ms"
                );

                // Give immediate compensation for forced re-grabs (0.08-0.25 stamina, scaled by pitch)
                if (pitch > ScuttleConsts.MIN_PITCH_FOR_PENALTY)
                {
                    // Example: pitch 30 gives factor 0.5 and 0.165 stamina; pitch 60 or more gives
                    // the 0.25 maximum, and pitch 0 or below gives nothing.
                    var refundFactor = Mathf.Clamp01((pitch - ScuttleConsts.MIN_PITCH_FOR_PENALTY) / 60f);
                    var immediateCompensation = Mathf.Lerp(ScuttleConsts.MIN_IMMEDIATE_COMPENSATION, ScuttleConsts.MAX_IMMEDIATE_COMPENSATION, refundFactor);

                    var compensationTracker = GetCompensationTracker(character);
                    // Opens a fresh window only if the last one began more than 10 s ago;
                    // otherwise earlier compensation still counts toward the 0.6 cap.
                    compensationTracker.ResetWindow(currentTime);

                    if (compensationTracker.CanCompensate(immediateCompensation))
                    {
                        StaminaHelper.ApplyStaminaRefund(character, immediateCompensation);
                        compensationTracker.AddCompensation(immediateCompensation);
                        // Stored so the stop patch can subtract it from the final refund instead
                        // of paying twice.
                        tracker.ImmediateCompensationGiven = immediateCompensation;

                        LogWarning(
                            $"IMMEDIATE COMPENSATION: +{immediateCompensation:F3} stamina (pitch={pitch:F1}°)"
                        );
                    }
                    else
                    {
                        if (ScuttleConsts.DebugMode)
                            LogDebug("IMMEDIATE COMPENSATION SKIPPED: Rate limit exceeded");
                    }
                }
            }
            else
            {
                // A non-consecutive grab ends any chain and tags the view with LONG_DELAY, which
                // the checks above treat as neither legitimate nor MOUSE1.
                if (tracker.ConsecutiveReGrabs > 0)
                {
                    if (ScuttleConsts.DebugMode)
                        LogDebug($"RE-GRAB CHAIN RESET: Long delay between climbs ({timeSinceLastClimb:F2}s)");
                    tracker.Reset();
                    SharedState.LastClimbEndTime[viewId] = 0f;
                    SharedState.LastStopReason[viewId] = "LONG_DELAY";
                }
            }
        }
    }

    /// <summary>
    /// The class attribute names only the type; the method attribute below selects StopClimbingRpc.
    /// </summary>
    [HarmonyPatch(typeof(CharacterClimbing))]
    static class Scuttle_CharacterClimbing_StopPatch
    {
        private static void LogDebug(string message)
        {
            if (ScuttleConsts.DebugMode)
                ScuttleConsts.Logger.LogInfo(message);
        }

        private static void LogWarning(string message)
        {
            ScuttleConsts.Logger.LogWarning(message);
        }

        private static ReGrabTracker GetTracker(Character character)
        {
            var viewId = character.photonView.ViewID;
            if (!SharedState.Trackers.ContainsKey(viewId))
                SharedState.Trackers[viewId] = new ReGrabTracker();
            return SharedState.Trackers[viewId];
        }


        [HarmonyPatch("StopClimbingRpc")]
        [HarmonyPrefix]
        static void Prefix(CharacterClimbing __instance, float setFall)
        {
            var character = __instance.GetComponent<Character>();
            if (character == null || !character.IsLocal) return;

            var tracker = GetTracker(character);
            var viewId = character.photonView.ViewID;
            var currentTime = Time.time;
            var currentStamina = character.data.currentStamina;
            var extraStamina = character.data.extraStamina;

            // Pairs with StartNewClimb in the start patch; the duration and loss below come from
            // those two records.
            tracker.EndCurrentClimb(currentTime, currentStamina, extraStamina);

            var climbDuration = tracker.CurrentClimb.Duration;
            var climbLoss = tracker.CurrentClimb.TotalStaminaLost;
            var climbStart = tracker.CurrentClimb.TotalStartStamina;

            // The ground counts only after more than 0.1 s on it, so a brief touch mid-climb is
            // not a landing.
            bool isGrounded = character.data.isGrounded && character.data.groundedFor > 0.1f;
            bool isVaulting = setFall > 0;
            bool isJumping = character.input.jumpWasPressed;
            bool isMouse1Stop = character.input.usePrimaryWasReleased;

            // Tested in this order, so a grounded stop is LANDED even if jump was pressed; a jump
            // and a primary release both map to MOUSE1 and so both feed the re-grab chain.
            var reason = isGrounded ? "LANDED" :
                        isVaulting ? "VAULT" :
                        isJumping ? "MOUSE1" :
                        isMouse1Stop ? "MOUSE1" : "OTHER";

            LogDebug(
                $"CLIMB STOPPED: Reason={reason}, Duration={climbDuration * 1000f:F0}ms, " +
                $"Loss={climbLoss:F3}, StartStam={climbStart:F3}, EndStam={currentStamina:F3}, " +
                $"Grounded={isGrounded}, ConsecutiveReGrabs={tracker.ConsecutiveReGrabs}"
            );

            // Only landing and vaulting end a chain here; MOUSE1 and OTHER stops keep it.
            bool isLegitimateStop = isGrounded || isVaulting;

            if (isLegitimateStop)
            {
                if (tracker.ConsecutiveReGrabs > 0)
                {
                    LogDebug(
                        $"RE-GRAB RESET: Legitimate stop detected (Reason={reason})"
                    );
                    tracker.Reset();
                    SharedState.LastClimbEndTime[viewId] = 0f;
                    SharedState.LastStopReason[viewId] = "LEGITIMATE_STOP";
                }

                // These overwrite the values just written, so after a legitimate stop the stored
                // reason is LANDED or VAULT and the end time is current.
                SharedState.LastClimbEndTime[viewId] = currentTime;
                SharedState.LastStopReason[viewId] = reason;

                // No refund follows a legitimate stop, so any pending forced-re-grab state is
                // simply dropped.
                if (tracker.CurrentClimbIsForcedReGrab)
                {
                    tracker.CurrentClimbIsForcedReGrab = false;
                    tracker.ImmediateCompensationGiven = 0f;
                }
            }
            else
            {
                if (tracker.CurrentClimbIsForcedReGrab)
                {
                    var pitch = character.data.lookValues.y;

                    LogDebug(
                        $"FORCED RE-GRAB CLIMB ENDED: Pitch={pitch:F1}°, Duration={climbDuration * 1000f:F0}ms, Loss={climbLoss:F3}"
                    );

                    // Climbs shorter than 0.2 s, or with no net stamina loss, get no final refund.
                    if (climbDuration >= ScuttleConsts.MIN_CLIMB_DURATION_SECONDS && climbLoss > 0)
                    {
                        var refund = RefundCalculator.CalculateRefund(climbDuration, climbLoss, climbStart, pitch);

                        if (tracker.ImmediateCompensationGiven > 0f)
                        {
                            var originalRefund = refund;
                            // Example: a computed refund of 0.152 after an immediate 0.165 becomes
                            // 0; a refund of 0.3 after 0.1 becomes 0.2.
                            refund = Mathf.Max(0.0f, refund - tracker.ImmediateCompensationGiven);
                            LogDebug(
                                $"ADJUSTING REFUND: Immediate given={tracker.ImmediateCompensationGiven:F3}, " +
                                $"Original refund={originalRefund:F3}, Final refund={refund:F3}"
                            );
                        }

                        if (refund > 0f)
                        {
                            // This is the tracker's own refund window, separate from the
                            // compensation window; each allows 0.6 per window.
                            tracker.Refund.ResetWindow(currentTime);

                            if (tracker.Refund.CanRefund(refund))
                            {
                                StaminaHelper.ApplyStaminaRefund(character, refund);
                                tracker.Refund.AddRefund(refund);

                                // Recomputed only for the log line.
                                var expectedLoss = RefundCalculator.CalculateExpectedLoss(climbDuration, pitch);
                                var lossOverExpected = climbLoss - expectedLoss;
                                LogWarning(
                                    $"FINAL REFUND | Pitch={pitch:F1}° | Duration={climbDuration * 1000f:F0}ms | " +
                                    $"Expected={expectedLoss:F3} | Actual={climbLoss:F3} | Over={lossOverExpected:F3} | " +
                                    $"Refund={refund:F3} | Total={tracker.Refund.RefundAmountInWindow:F3}/{ScuttleConsts.MAX_REFUND_PER_WINDOW:F3}"
                                );
                                // A paid refund also ends any re-grab chain for this view.
                                tracker.Reset();
                            }
                            else
                            {
                                if (ScuttleConsts.DebugMode)
                                    LogDebug("REFUND SKIPPED: Rate limit exceeded");
                            }
                        }
                        else
                        {
                            if (ScuttleConsts.DebugMode)
                                LogDebug("REFUND SKIPPED: Calculated refund amount was 0 after subtracting immediate compensation");
                        }
                    }
                    else
                    {
                        if (ScuttleConsts.DebugMode)
                            LogDebug(
                                $"REFUND SKIPPED: Conditions not met - pitch={pitch:F1}°, duration={climbDuration:F2}s, loss={climbLoss:F3}"
                            );
                    }

                    // Cleared whether or not a refund was paid, so the next climb starts
                    // unflagged.
                    tracker.CurrentClimbIsForcedReGrab = false;
                    tracker.ImmediateCompensationGiven = 0f;
                }

                // Every non-legitimate stop records its time and reason, which the start patch
                // reads to detect a consecutive grab.
                SharedState.LastClimbEndTime[viewId] = currentTime;
                SharedState.LastStopReason[viewId] = reason;
            }
        }
    }
}
