/* Stand-in for the game's CharacterInput: what the player's device gives the character. The device
 * (the player, or a test) writes movementInput (held), lookInput (this frame's look delta) and the
 * this-frame button flags; Sample runs each frame before the movement reads them, and the flags are
 * cleared at the end of the frame. */
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterInput : MonoBehaviour
{
    public Vector2 movementInput;
    public Vector2 lookInput;
    public bool jumpWasPressed;
    public bool usePrimaryWasReleased;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Sample(bool playerMovementActive)
    {
        if (!playerMovementActive)
            movementInput = Vector2.zero;
    }

    private void LateUpdate()
    {
        jumpWasPressed = false;
        usePrimaryWasReleased = false;
    }
}
