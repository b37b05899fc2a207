/* Stand-in for the game's CharacterGrabbing: while the player's own character reaches (isReaching)
 * and can grab, Reach pulls every climber within 4 m and 60 degrees of its look direction that can
 * be helped towards its own centre. A climber can be helped when it is alive and below the pull
 * point. */
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterGrabbing : MonoBehaviour
{
    public bool isReaching;

    private Character character;

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    private void Update()
    {
        if (isReaching && character == Character.localCharacter && CanGrab())
            Reach();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Reach()
    {
        foreach (Character target in Character.AllCharacters)
        {
            if (target == null || target == character)
                continue;
            Vector3 toTarget = target.Center - character.Center;
            if (toTarget.magnitude > 4f)
                continue;
            if (Vector3.Angle(character.data.lookDirection, toTarget) > 60f)
                continue;
            if (TargetCanBeHelped(target, character))
                target.DragTowards(character.Center, 30f);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TargetCanBeHelped(Character target, Character helper)
    {
        return target.data.isClimbing && !target.data.dead && TargetCanBeHelped(target, helper.Center);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TargetCanBeHelped(Character target, Vector3 pullTarget)
    {
        return target.data.isClimbing && target.Center.y < pullTarget.y;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanGrab()
    {
        CharacterData data = character.data;
        return !data.isClimbing && !data.isRopeClimbing && !data.isVineClimbing;
    }
}
