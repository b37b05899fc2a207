/* Stand-in for the game's CharacterData: the state of one character that the game's parts and the
 * player write and read each frame (stamina, timers, movement, climbing, look, control). */
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterData : MonoBehaviour
{
    public float currentStamina = 1f;
    public float extraStamina;
    public float sinceUseStamina;
    public float outOfStaminaFor;
    public float lastFrameTotalStamina = 1f;

    public Vector3 worldMovementInput;
    public float sinceJump;
    public bool isSprinting;
    public bool isClimbing;
    public bool isRopeClimbing;
    public bool isVineClimbing;
    public bool isGrounded = true;
    public float groundedFor;
    // On a slope too steep to stand on: the body keeps the speed the slope gives it.
    public bool isSliding;

    public bool passedOut;
    public bool fullyPassedOut;
    public bool dead;
    public bool isInvincible;
    public bool isSkeleton { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public Vector2 lookValues;
    public Vector3 lookDirection = Vector3.forward;

    public float ragdollControlClamp = 1f;
    public float currentRagdollControll = 1f;
    // Seconds left of a fall (Character.Fall); control is 0 meanwhile.
    public float fallSeconds;

    public Item currentItem;
    public Character carriedPlayer;
}
