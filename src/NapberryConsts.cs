/*
 * Holds the Napberry item's numeric identifier and a runtime debug switch.
 */
namespace coopPlus
{
    /// <summary>
    /// Constants for Napberry item functionality.
    /// </summary>
    public static class NapberryConsts
    {
        public static bool DebugMode = false;
        public const int ITEM_ID = 110;
    }
}
