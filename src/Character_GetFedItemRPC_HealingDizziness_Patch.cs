/*
 * After a character receives a fed item through the game's RPC, the local owner finds the item by
 * its Photon view ID and passes it to DizzinessHealing.TryApply.
 */
using HarmonyLib;
using Photon.Pun;

namespace coopPlus
{
    [HarmonyPatch(typeof(Character), nameof(Character.GetFedItemRPC))]
    internal static class Character_GetFedItemRPC_HealingDizziness_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Character __instance, int itemPhotonID)
        {
            if (__instance == null)
                return;

            // Only the fed character's own client applies the effect.
            if (!__instance.IsLocal)
                return;

            PhotonView view = PhotonView.Find(itemPhotonID);
            if (view == null)
                return;

            Item item = view.GetComponent<Item>();
            if (item == null)
                return;

            DizzinessHealing.TryApply(item, __instance);
        }
    }
}
