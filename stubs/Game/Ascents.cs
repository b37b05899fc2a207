/* Stand-in for the game's ascent (difficulty level) settings: plain values for the chosen ascent,
   set as a player's choice would set them. */
public static class Ascents
{
    public static float etcDamageMultiplier = 1f;
    public static float climbStaminaMultiplier = 1f;
}
