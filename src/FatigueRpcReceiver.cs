/*
 * Photon RPC endpoints for fatigue on a character. One mirrors the owner's value onto remote
 * copies. The other lets any client ask the owner to lower fatigue by a positive amount, ignored
 * if the character is dead.
 */
using Photon.Pun;
using UnityEngine;

namespace coopPlus
{
    public class FatigueRpcReceiver : MonoBehaviourPun
    {
        private Character character;

        private void Awake()
        {
            character = GetComponent<Character>();
        }

        [PunRPC]
        public void Fatigue_RPC_Sync(float value)
        {
            FatigueTracker tracker = GetComponent<FatigueTracker>();
            // The owner ignores sync calls, so its own value is never overwritten by them.
            if (tracker != null && !tracker.character.IsLocal)
            {
                tracker.fatigueValue = Mathf.Clamp01(value);
            }
        }

        [PunRPC]
        public void RPC_ReduceFatigue(float amount)
        {
            // Only the copy owned by this client applies the reduction; other copies ignore the
            // call.
            if (!photonView.IsMine) return;            // extra safety
            if (character == null || amount <= 0f) return;

            if (character.data.dead)
            {
                // Do nothing if the character is dead
                return;
            }

            FatigueTracker tracker = GetComponent<FatigueTracker>();
            if (tracker == null) return;

            // Floored at 0, so 0.1 minus 0.3 gives 0.
            tracker.fatigueValue = Mathf.Max(0f, tracker.fatigueValue - amount);
        }
    }
}
