/*
 * Runs on other clients when the owner broadcasts a dizziness value, writing it into this
 * character's tracker clamped to 0–1. The owner's own copy ignores the call.
 */
using Photon.Pun;
using UnityEngine;

namespace coopPlus
{
    public class DizzinessRpcReceiver : MonoBehaviourPun
    {
        [PunRPC]
        public void Dizziness_RPC_Sync(float value)
        {
            // Only remote clients update from RPC
            var tracker = GetComponent<DizzinessTracker>();
            if (tracker != null && !tracker.character.IsLocal)
            {
                tracker.dizzinessValue = Mathf.Clamp01(value);
            }
        }
    }
}
