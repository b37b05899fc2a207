/*
 * When an emote is chosen from the wheel, this reads the private chosenEmoteData by reflection. If
 * its animation is A_Scout_Emote_PlayDead, it starts the local character's play-dead window before
 * Choose itself runs. The field lookup repeats on every call, and a missing field or empty choice
 * does nothing.
 */
using HarmonyLib;
using System.Reflection;

namespace coopPlus;

[HarmonyPatch(typeof(EmoteWheel), "Choose")]
internal static class EmoteWheel_Choose_Patch
{
    [HarmonyPrefix]
    private static void Prefix(EmoteWheel __instance)
    {
        // Use reflection to access the private field "chosenEmoteData"
        FieldInfo field = typeof(EmoteWheel).GetField("chosenEmoteData",
            BindingFlags.Instance | BindingFlags.NonPublic);
        if (field == null) return;

        EmoteWheelData chosenEmote = field.GetValue(__instance) as EmoteWheelData;
        if (chosenEmote == null) return;

        // Check if it's the Play Dead emote
        if (chosenEmote.anim == "A_Scout_Emote_PlayDead")
        {
            Character character = Character.localCharacter;
            if (character == null) return;

            FatigueTracker tracker = character.GetComponent<FatigueTracker>();
            if (tracker == null) return;

            tracker.SetPlayingDead(true);
        }
    }
}
