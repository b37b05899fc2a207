/*
 * After any item is consumed, if its itemID is 110 and the consumer is the local character, this
 * clears that character's exertion, fatigue and dizziness.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace coopPlus;

[HarmonyPatch(typeof(Item), "Consume")]
internal static class Napberry_Item_Consume_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Item __instance, int consumerID)
    {
        if (__instance.itemID != NapberryConsts.ITEM_ID) return;
        var pv = PhotonNetwork.GetPhotonView(consumerID);
        // The consumer ID is resolved as a Photon view; a remote consumer's state is left to that
        // player's own client.
        if (pv == null) return;
        var cc = pv.GetComponent<Character>();
        if (cc == null || !cc.IsLocal) return;

        var tracker = cc.GetComponent<FatigueTracker>();
        tracker?.ClearExertion();
        FatigueConsts.ClearFatigue(cc);
        DizzinessConsts.ClearDizziness(cc);
    }
}
