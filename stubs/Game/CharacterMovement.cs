/* Stand-in for the game's CharacterMovement. Each frame, for the player's own character: samples the
 * input, turns the look input into look values (CameraLook), turns the movement input into world
 * movement, spends sprint stamina and jumps when asked. For every copy: eases each ragdoll part's
 * velocity towards the walking velocity (speed scaled by movementModifier and ragdoll control), unless
 * it slides (then the body keeps the speed it has), moves the character along the ground with the
 * hip's velocity, and lands it after a jump or a climb. */
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class CharacterMovement : MonoBehaviour
{
    private const float WalkSpeed = 3f;
    private const float SprintMultiplier = 2f;
    private const float SprintStaminaPerSecond = 0.1f;
    private const float JumpStamina = 0.05f;
    private const float Responsiveness = 10f;

    public float movementModifier = 1f;

    private Character character;
    private bool inAir;
    private bool wasClimbing;

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    private void Update()
    {
        CharacterData data = character.data;
        float dt = Time.deltaTime;

        if (character.IsLocal)
        {
            character.input.Sample(true);
            CameraLook();
            Vector2 move = character.input.movementInput;
            data.worldMovementInput = Quaternion.Euler(0f, data.lookValues.x, 0f) * new Vector3(move.x, 0f, move.y);

            if (data.isSprinting && !character.UseStamina(SprintStaminaPerSecond * dt, true, false))
                data.isSprinting = false;

            if (character.input.jumpWasPressed && character.CheckJump())
                character.photonView.RPC(nameof(JumpRpc), RpcTarget.All, false);
        }

        bool climbing = data.isClimbing || data.isRopeClimbing || data.isVineClimbing;
        float speed = climbing ? 0f : WalkSpeed * (data.isSprinting ? SprintMultiplier : 1f) * movementModifier * data.currentRagdollControll;
        Vector3 targetVelocity = data.worldMovementInput * speed;
        if (!data.isSliding)
        {
            foreach (Bodypart part in character.refs.ragdoll.partList)
                part.Rig.linearVelocity = Vector3.Lerp(part.Rig.linearVelocity, targetVelocity, Responsiveness * dt);
        }

        Vector3 velocity = character.GetBodypart(BodypartType.Hip).Rig.linearVelocity;
        character.transform.position += new Vector3(velocity.x, 0f, velocity.z) * dt;

        if (wasClimbing && !climbing)
            inAir = true;
        wasClimbing = climbing;
        if (inAir && !climbing && velocity.y < 0.1f)
        {
            inAir = false;
            data.isGrounded = true;
        }
    }

    // Look input is this frame's delta in degrees: x turns (yaw), y looks up (pitch).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CameraLook()
    {
        CharacterData data = character.data;
        data.lookValues += character.input.lookInput;
        data.lookValues.y = Mathf.Clamp(data.lookValues.y, -85f, 85f);
        data.lookDirection = Quaternion.Euler(-data.lookValues.y, data.lookValues.x, 0f) * Vector3.forward;
        character.input.lookInput = Vector2.zero;
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JumpRpc(bool isPalJump)
    {
        CharacterData data = character.data;
        data.sinceJump = 0f;
        data.isGrounded = false;
        inAir = true;
        if (character.IsLocal)
            character.UseStamina(JumpStamina, true, false);
        character.OnJump();
    }
}
