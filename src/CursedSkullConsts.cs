/*
 * Constants for item 25: an explosion radius and a mutable debug flag.
 */
namespace coopPlus
{
    public static class CursedSkullConsts
    {
        public const int ITEM_ID = 25;

        public const float EXPLOSION_RADIUS = 900f;
        public static bool DebugMode = false;
    }
}
