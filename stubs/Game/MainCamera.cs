/* Stand-in for the game's main camera: one per level, reachable through MainCamera.instance. The
   host places it where the player looks from. */
using UnityEngine;

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;

    private void Awake()
    {
        instance = this;
    }
}
