/* Stand-in for the game's CharacterClimbing: StartClimbRpc puts the character on a wall and
 * StopClimbingRpc takes it off. While the player's own character climbs, each second costs between
 * minStaminaUsage (holding still) and maxStaminaUsage (full movement input), scaled by
 * Ascents.climbStaminaMultiplier; letting go (primary released or jump pressed) or running out of
 * stamina ends the climb. */
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class CharacterClimbing : MonoBehaviour
{
    public float maxStaminaUsage;
    public float minStaminaUsage;

    private Character character;

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    private void Start()
    {
        maxStaminaUsage = 0.5f;
        minStaminaUsage = 0.05f;
    }

    private void Update()
    {
        CharacterData data = character.data;
        if (!data.isClimbing || !character.IsLocal)
            return;

        if (character.input.usePrimaryWasReleased || character.input.jumpWasPressed)
        {
            StopClimbingRpc(0f);
            return;
        }

        float perSecond = Mathf.Lerp(minStaminaUsage, maxStaminaUsage, character.input.movementInput.magnitude);
        float usage = perSecond * Ascents.climbStaminaMultiplier * Time.deltaTime;
        if (data.currentStamina + data.extraStamina < usage)
        {
            StopClimbingRpc(0f);
            return;
        }
        character.UseStamina(usage, true, false);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartClimbRpc(Vector3 climbPos, Vector3 climbNormal)
    {
        character.data.isClimbing = true;
        character.data.isGrounded = false;
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopClimbingRpc(float setFall)
    {
        character.data.isClimbing = false;
    }
}
