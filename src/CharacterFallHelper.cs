/*
 * Small helpers for other features. One makes the local character fall by invoking the non-public
 * Character.Fall through reflection. The other forwards a Perlin screen shake to GamefeelHandler
 * when it exists.
 */
using System.Reflection;
using UnityEngine;

namespace coopPlus
{
    public static class CharacterFallHelper
    {
        /// <summary>
        /// Cached after the first successful lookup; a failed lookup leaves it null, so each later
        /// call searches and logs again.
        /// </summary>
        private static MethodInfo _fallMethod;

        public static void TriggerFall(Character character, float seconds, float screenShake = 0f)
        {
            if (character == null || !character.IsLocal)
                return;

            if (_fallMethod == null)
            {
                _fallMethod = typeof(Character).GetMethod("Fall",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                
                if (_fallMethod == null)
                {
                    DizzinessConsts.Logger.LogError("Could not find Character.Fall method!");
                    return;
                }
            }

            // The arguments are passed in order, seconds then screenShake, and must match Fall's
            // parameter list.
            _fallMethod.Invoke(character, new object[] { seconds, screenShake });
        }

        public static void TriggerScreenShake(float amount, float duration = 0.2f, float scale = 15f)
        {
            if (GamefeelHandler.instance == null)
                return;
                
            GamefeelHandler.instance.AddPerlinShake(amount, duration, scale);
        }
    }
}
