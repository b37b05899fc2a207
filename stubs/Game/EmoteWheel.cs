/* Stand-in for the game's emote wheel: the player hovers an emote (Hover) and chooses it (Choose),
 * which plays its animation on the local character. */
using System.Runtime.CompilerServices;
using UnityEngine;

public class EmoteWheelData
{
    public string name;
    public string anim;
}

public class EmoteWheel : MonoBehaviour
{
    private EmoteWheelData chosenEmoteData;

    public void Hover(EmoteWheelData emoteData)
    {
        chosenEmoteData = emoteData;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Choose()
    {
        if (chosenEmoteData == null || Character.localCharacter == null)
            return;
        Character.localCharacter.refs.animations.PlayEmote(chosenEmoteData.anim);
    }
}
