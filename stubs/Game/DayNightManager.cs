/* Stand-in for the game's day and night cycle: isDay is 1 by day and 0 at night, a plain value
   the host sets. Start runs once the level has been entered. */
using UnityEngine;

public class DayNightManager : MonoBehaviour
{
    public static DayNightManager instance;

    public float isDay = 1f;

    private void Awake()
    {
        instance = this;
    }

    // The cycle begins when the level has been entered.
    private void Start()
    {
    }
}
