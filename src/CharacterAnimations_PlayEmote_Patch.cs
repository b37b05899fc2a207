/*
 * When the local character starts the A_Scout_Emote_PlayDead emote, this marks its tracker as
 * playing dead. It then starts a coroutine on the animator that clears the flag after 5 s. The
 * handle is one static field, and a repeat emote stops the stored coroutine first, so only the
 * newest timer runs.
 */
using HarmonyLib;
using System.Collections;
using UnityEngine;

namespace coopPlus;

[HarmonyPatch(typeof(CharacterAnimations), "PlayEmote")]
internal static class CharacterAnimations_PlayEmote_Patch
{
    private static Coroutine activeResetCoroutine;

    [HarmonyPrefix]
    private static void Prefix(CharacterAnimations __instance, string emoteName)
    {
        Character character = __instance.GetComponent<Character>();
        if (character == null || !character.IsLocal) return;

        FatigueTracker tracker = character.GetComponent<FatigueTracker>();
        if (tracker == null) return;

        if (emoteName == "A_Scout_Emote_PlayDead")
        {
            // Stop any existing coroutine
            if (activeResetCoroutine != null)
            {
                __instance.StopCoroutine(activeResetCoroutine);
            }

            tracker.SetPlayingDead(true);
            activeResetCoroutine = __instance.StartCoroutine(ResetPlayDeadAfterDelay(tracker, 5.0f, __instance));
        }
    }

    private static IEnumerator ResetPlayDeadAfterDelay(FatigueTracker tracker, float delay, CharacterAnimations animator)
    {
        yield return new WaitForSeconds(delay);

        // The tracker's own window ends after 4 s, so this clears the flag only if it was renewed
        // in the meantime. Otherwise nothing changes and the stored handle is left as it was.
        if (tracker != null && tracker.IsPlayingDead)
        {
            tracker.SetPlayingDead(false);
            activeResetCoroutine = null;
        }
    }
}
