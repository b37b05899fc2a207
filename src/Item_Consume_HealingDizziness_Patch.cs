/*
 * A Harmony postfix on Item.Consume. It resolves the consumer ID through Photon to a character
 * and, only for the local player's character, passes the item to DizzinessHealing. An ID of -1, a
 * feeder consumer, or an unresolvable view all leave dizziness unchanged.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace coopPlus
{
    [HarmonyPatch(typeof(Item), "Consume")]
    internal static class Item_Consume_HealingDizziness_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Item __instance, int consumerID)
        {
            if (consumerID == -1) return;

            // Try to see if this is a *feeder-character* (ghost/feeder) path
            if (__instance.TryGetFeeder(out _))
            {
                return;
            }

            // Normal live-character path
            PhotonView pv = PhotonNetwork.GetPhotonView(consumerID);
            if (pv == null) return;

            Character c = pv.GetComponent<Character>();
            if (c == null) return;

            if (!c.IsLocal) return;   // only local player gets dizzy HP logic

            DizzinessHealing.TryApply(__instance, c);
        }
    }
}
