/*
 * Per-character climb state: the current climb record, its refund window, the MOUSE1 re-grab chain
 * count, and whether the current climb is a forced re-grab along with how much was paid up front.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus
{
    public class ReGrabTracker
    {
        public ClimbData CurrentClimb { get; private set; }
        public RefundTracker Refund { get; private set; }
        public int ConsecutiveReGrabs { get; set; } = 0;
        public float LastReGrabTime { get; set; } = 0f;
        public bool CurrentClimbIsForcedReGrab { get; set; } = false;
        public float ImmediateCompensationGiven { get; set; } = 0f;

        public ReGrabTracker()
        {
            CurrentClimb = new ClimbData();
            Refund = new RefundTracker();
            CurrentClimb.Reset();
        }

        /// <summary>
        /// Clears the chain and forced-grab state only; the climb record and refund window keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            ConsecutiveReGrabs = 0;
            LastReGrabTime = 0f;
            CurrentClimbIsForcedReGrab = false;
            ImmediateCompensationGiven = 0f;
        }

        public void RegisterReGrab(float currentTime)
        {
            ConsecutiveReGrabs++;
            LastReGrabTime = currentTime;
        }

        /// <summary>
        /// Clears the forced flag on every new climb; the start patch sets it again afterwards when
        /// the grab is forced.
        /// </summary>
        public void StartNewClimb(float time, float stamina, float bonus)
        {
            CurrentClimb.RecordStart(time, stamina, bonus);
            CurrentClimbIsForcedReGrab = false;
            ImmediateCompensationGiven = 0f;
        }

        public void EndCurrentClimb(float time, float stamina, float bonus)
        {
            CurrentClimb.RecordEnd(time, stamina, bonus);
        }
    }
}
