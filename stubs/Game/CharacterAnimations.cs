/* Stand-in for the game's CharacterAnimations: PlayEmote records the emote the character now plays. */
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterAnimations : MonoBehaviour
{
    public string currentEmote;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayEmote(string emoteName)
    {
        currentEmote = emoteName;
    }
}
