/*
 * Ties three game events to fatigue. A dart hit clears fatigue, dizziness and the running total of
 * the hit character on the client where that character is local. An AOE whose name contains
 * CureAll makes the master client send each living character in range an RPC_ReduceFatigue of up
 * to 0.10, scaled by the AOE's distance falloff. A charge used on the item with itemID 24 lowers
 * the local user's fatigue by 0.15 and its running total by 1.2.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;
using System.Reflection;

namespace coopPlus;

[HarmonyPatch(typeof(Action_RaycastDart), "RPC_DartImpact")]
internal static class Action_RaycastDart_Patch
{
    [HarmonyPostfix]
    private static void Postfix(int characterID, Vector3 origin, Vector3 endpoint)
    {
        if (characterID == -1) return;
        try
        {
            var pv = PhotonNetwork.GetPhotonView(characterID);
            if (pv == null) return;

            Character character = pv.GetComponent<Character>();
            // Only the client where the hit character is local acts, which is where that
            // character's tracker updates.
            if (character == null || !character.IsLocal) return;

            FatigueConsts.ClearFatigue(character);
            DizzinessConsts.ClearDizziness(character);
            character.GetComponent<FatigueTracker>()?.ClearExertion();
        }
        catch (System.Exception ex)
        {
            FatigueConsts.Logger?.LogWarning($"[coopPlus/Blowgun] Failed to process hit: {ex.Message}");
        }
    }
}

[HarmonyPatch(typeof(AOE), "Explode")]
internal static class CureAll_AOE_Explode_Patch
{
    private static FieldInfo hasExplodedField;
    /// <summary>
    /// isProcessing is true only while the prefix's try block runs, and the postfix returns early
    /// while it is set.
    /// </summary>
    private static bool isProcessing;

    static CureAll_AOE_Explode_Patch()
    {
        isProcessing = false;
        hasExplodedField = typeof(AOE).GetField("hasExploded", BindingFlags.NonPublic | BindingFlags.Instance);
    }

    [HarmonyPrefix]
    private static bool Prefix(AOE __instance)
    {
        if (isProcessing) return true;
        if (hasExplodedField != null && (bool)hasExplodedField.GetValue(__instance)) return true;

        bool isCureAll = __instance.name.Contains("CureAll") ||
                         __instance.name.Contains("AOE_CureAll");
        if (!isCureAll) return true;

        isProcessing = true;
        try
        {
            if (hasExplodedField != null) hasExplodedField.SetValue(__instance, true);

            return true;
        }
        finally
        {
            isProcessing = false;
        }
    }

    /// <summary>
    /// Runs only on the master client. It collects every character touched by the sphere, plus any
    /// player a touched character is carrying, without duplicates. Each one must pass the AOE's own
    /// distance, falloff, minimum-factor and line-of-sight tests. Example: with range 10 and
    /// factorPow 1, a target at distance 4 gets factor 0.6 and a request for 0.06 less fatigue.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(AOE __instance)
    {
        if (isProcessing) return;

        bool isCureAll = __instance.name.Contains("CureAll") ||
                         __instance.name.Contains("AOE_CureAll");
        if (!isCureAll) return;

        if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;

        Collider[] colliders = Physics.OverlapSphere(__instance.transform.position, __instance.range, HelperFunctions.GetMask(__instance.mask));
        List<Character> characters = new List<Character>();

        Character hitCharacter;
        Character carrier;
        foreach (Collider collider in colliders)
        {
            if (CharacterRagdoll.TryGetCharacterFromCollider(collider, out hitCharacter) && !characters.Contains(hitCharacter))
            {
                characters.Add(hitCharacter);
            }
            // A carried player is added even if its own collider was not hit, but it still has to
            // pass the distance test below.
            if (CharacterRagdoll.TryGetCharacterFromCollider(collider, out carrier) && carrier.data.carriedPlayer != null && !characters.Contains(carrier.data.carriedPlayer))
            {
                characters.Add(carrier.data.carriedPlayer);
            }
        }

        foreach (Character target in characters)
        {
            if (target.data.dead || target.data.fullyPassedOut) continue;

            float distance = Vector3.Distance(__instance.transform.position, target.Center);
            if (distance > __instance.range) continue;

            float factor = Mathf.Pow(1f - distance / __instance.range, __instance.factorPow);
            if (factor < __instance.minFactor) continue;

            // The target is skipped when requireLineOfSigh is set and terrain lies between the
            // blast and the target's center.
            if (__instance.requireLineOfSigh && HelperFunctions.LineCheck(__instance.transform.position, target.Center, HelperFunctions.LayerType.TerrainMap).transform) continue;

            float fatigueReduction = CureAllConsts.AOE_FATIGUE_REDUCTION_BASE * factor;

            var rpcReceiver = target.GetComponent<FatigueRpcReceiver>();
            if (rpcReceiver != null)
            {
                // The RPC goes only to the owner of the target's PhotonView.
                rpcReceiver.photonView.RPC("RPC_ReduceFatigue", rpcReceiver.photonView.Owner, fatigueReduction);
            }
        }
    }
}

// CureAll bottle use — reduces fatigue + lowers exertion window.
[HarmonyPatch(typeof(Action_ReduceUses), "RunAction")]
internal static class CureAll_ReduceUses_RunAction_Patch
{
    private static FieldInfo itemField;
    private static FieldInfo characterField;
    private static PropertyInfo characterProperty;

    [HarmonyPostfix]
    private static void Postfix(Action_ReduceUses __instance)
    {
        if (itemField == null)
            itemField = typeof(ItemActionBase).GetField("item", BindingFlags.NonPublic | BindingFlags.Instance);

        Item item = itemField?.GetValue(__instance) as Item;
        if (item == null || item.itemID != CureAllConsts.ITEM_ID) return;

        if (characterProperty == null && characterField == null)
        {
            characterProperty = typeof(ItemActionBase).GetProperty("character",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (characterProperty == null)
                characterField = typeof(ItemActionBase).GetField("character",
                    BindingFlags.NonPublic | BindingFlags.Instance);
        }

        Character character = null;
        if (characterProperty != null)
            character = characterProperty.GetValue(__instance) as Character;
        if (character == null && characterField != null)
            character = characterField.GetValue(__instance) as Character;
        if (character == null || !character.IsLocal) return;
        if (character.data.dead || character.data.fullyPassedOut) return;

        FatigueTracker tracker = character.GetComponent<FatigueTracker>();
        if (tracker == null) return;

        tracker.fatigueValue             = Mathf.Max(0f, tracker.fatigueValue - CureAllConsts.FATIGUE_REDUCTION);
        tracker.AdjustExertion(-CureAllConsts.EXERTION_REDUCTION);

        if (FatigueConsts.DebugMode)
        {
            FatigueConsts.Logger?.LogInfo(
                $"[coopPlus/CureAll] Use consumed by {character.characterName}: " +
                $"-{CureAllConsts.FATIGUE_REDUCTION:F2} fatigue, " +
                $"-{CureAllConsts.EXERTION_REDUCTION:F2} exertion"
            );
        }
    }
}
