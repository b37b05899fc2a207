/*
 * Makes the rope-anchor tool measure range from a point just above the ground under its holder
 * rather than from the character center, with fixed blue and red ranges. A transpiler rewrites the
 * game's Update, and a prefix runs before it each frame on the owning client. The prefix writes
 * the ranges and briefly pins the camera height relative to the ground. It also tracks a cast:
 * once an anchor and a valid spot appear, the spot is locked, and the cast is cancelled if that
 * spot ends up beyond blue range. Helper methods find the ground point with downward raycasts.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Photon.Pun;
using Photon.Realtime;
using System.Linq;

namespace coopPlus
{
    /// <summary>
    /// Adjusts cactus rope ranges with a FIXED vertical offset from ground.
    /// </summary>
    [HarmonyPatch(typeof(RopeTier))]
    internal static class RopeTier_AnchorRange_Patch
    {
        // Distance settings
        public const float BLUE_PREVIEW_RANGE  = 2.0f;  // Blue (anchor can be created)
        public const float RED_PREVIEW_RANGE   = 2.5f;  // Red (has anchor but too far)
        public const bool USE_GROUND_POSITION = true;      // Use ground position as base
        public const float VERTICAL_OFFSET = 0.07f;        // Fixed offset from ground
        public const bool USE_CONSISTENT_RAYCAST_HEIGHT = true; // Use consistent height for raycast
        public const float FIXED_RAYCAST_HEIGHT = 1.2f;     // Height of raycast above ground

        // Cached field infos for performance
        private static readonly FieldInfo _maxAnchorGhostDistanceField = AccessTools.Field(typeof(RopeTier), "maxAnchorGhostDistance");
        /// <summary>
        /// These are looked up once at class initialisation; a missing field gives null, and the ?.
        /// calls below then skip that read or write.
        /// </summary>
        private static readonly FieldInfo _maxAnchorDistanceField = AccessTools.Field(typeof(RopeTier), "maxAnchorDistance");
        private static readonly FieldInfo _releaseCheckField = AccessTools.Field(typeof(RopeTier), "releaseCheck");
        private static readonly FieldInfo _goodAnchorPlaceField = AccessTools.Field(typeof(RopeTier), "goodAnchorPlace");
        private static readonly FieldInfo _ropeAnchorField = AccessTools.Field(typeof(RopeTier), "ropeAnchor");
        private static readonly FieldInfo _timeWithGoodAnchorField = AccessTools.Field(typeof(RopeTier), "timeWithGoodAnchor");
        private static readonly FieldInfo _itemField = AccessTools.Field(typeof(RopeTier), "item");
        private static readonly FieldInfo _itemOverrideProgressField = AccessTools.Field(typeof(Item), "overrideProgress");
        private static readonly FieldInfo _itemOverrideForceProgressField = AccessTools.Field(typeof(Item), "overrideForceProgress");
        private static readonly MethodInfo _getBodypartMethod = AccessTools.Method(typeof(Character), "GetBodypart", new[] { typeof(BodypartType) });
        private static readonly FieldInfo _mainCameraInstanceField = AccessTools.Field(typeof(MainCamera), "instance");

        // When the player starts casting the anchor, we capture the green preview
        // world position and use it for all subsequent frames.
        private static Vector3 _lockedAnchorPosition;
        /// <summary>
        /// Static, so one cast state and one locked point are shared by every RopeTier instance on
        /// this client.
        /// </summary>
        private static bool _isCasting;

        [HarmonyPatch("Update")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler_Update(IEnumerable<CodeInstruction> instructions)
        {
            // Instructions are edited in place, so labels and the instruction count stay
            // unchanged.
            var il = new List<CodeInstruction>(instructions);

            for (int i = 0; i < il.Count; i++)
            {
                // Redirect the game's distance reads:
                //     maxAnchorGhostDistance -> maxAnchorDistance
                if (il[i].opcode == OpCodes.Ldfld &&
                    il[i].operand is FieldInfo f &&
                    f == _maxAnchorGhostDistanceField)
                {
                    // After this, every read of the ghost distance inside Update yields
                    // maxAnchorDistance, which the prefix sets to BLUE_PREVIEW_RANGE.
                    il[i].operand = _maxAnchorDistanceField;
                }

                // Replace character.Center with GetDistancePoint(character)
                //     The Character already on the stack becomes the argument of
                //     our static helper, and its Vector3 result replaces Center.
                if (il[i].opcode == OpCodes.Callvirt &&
                    il[i].operand is MethodInfo m &&
                    m.Name == "get_Center" &&
                    m.DeclaringType == typeof(Character))
                {
                    // Call replaces Callvirt because the target is static; the stack shape is
                    // unchanged (one Character consumed, one Vector3 returned), so no other
                    // instruction has to move.
                    il[i].opcode = OpCodes.Call;
                    il[i].operand = AccessTools.Method(typeof(RopeTier_AnchorRange_Patch), "GetDistancePoint");
                }
            }

            return il;
        }

        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        private static void Prefix_Update(RopeTier __instance)
        {
            // Only the owning client adjusts ranges, moves the camera or tracks casting.
            if (!__instance.photonView.IsMine) return;

            // Set preview distances (blue and red)
            _maxAnchorDistanceField?.SetValue(__instance, BLUE_PREVIEW_RANGE);
            // Written every frame before the original Update body reads them, so they override
            // whatever values the item carried.
            _maxAnchorGhostDistanceField?.SetValue(__instance, RED_PREVIEW_RANGE);

            // Force consistent raycast height
            if (MainCamera.instance != null)
            {
                // Store original camera position
                Vector3 originalCamPos = MainCamera.instance.transform.position;

                // Get character position
                Item item = _itemField?.GetValue(__instance) as Item;
                if (item != null && item.holderCharacter != null)
                {
                    // Example: a ground hit at y = 10 gives charPos.y = 10.1 + 0.07 = 10.17, so
                    // the camera is placed at y = 11.37 with its x and z kept.
                    Vector3 charPos = GetCharacterPosition(item.holderCharacter);

                    // Override camera position for raycast calculations only
                    Vector3 fixedCamPos = new Vector3(originalCamPos.x, charPos.y + FIXED_RAYCAST_HEIGHT, originalCamPos.z);
                    // A restoring coroutine is started on every frame this runs, each writing back
                    // the position captured before that frame's override.
                    MainCamera.instance.transform.position = fixedCamPos;

                    // Start coroutine to restore camera position at end of frame
                    __instance.StartCoroutine(RestoreCameraPosition(originalCamPos));
                }
            }

            // Check if the item is held
            Item currentItem = _itemField?.GetValue(__instance) as Item;
            if (currentItem == null || currentItem.itemState != ItemState.Held)
            {
                // Dropping or stowing the item ends any cast, so a later pickup starts unlocked.
                _isCasting = false;
                return;
            }

            // Check if we are in cast mode (releaseCheck bool is true)
            bool releaseCheck = _releaseCheckField != null && (bool)_releaseCheckField.GetValue(__instance);
            // A null field value comes back as a null RaycastHit?, which the checks below treat as
            // no valid spot.
            RaycastHit? goodAnchorPlace = _goodAnchorPlaceField?.GetValue(__instance) as RaycastHit?;
            object ropeAnchor = _ropeAnchorField?.GetValue(__instance);

            // A cast begins on the first frame where an anchor object and a valid spot exist while
            // releaseCheck is false; the spot's point at that moment is locked.
            if (!_isCasting && ropeAnchor != null && goodAnchorPlace != null && !releaseCheck)
            {
                _isCasting = true;
                _lockedAnchorPosition = goodAnchorPlace.Value.point;
            }

            if (_isCasting && ropeAnchor != null && goodAnchorPlace != null)
            {
                // Lock the anchor position to the green preview target, even
                // though the camera raycast moves slightly each frame.
                RaycastHit anchorHit = goodAnchorPlace.Value;
                // Only the point is replaced; the normal and collider still come from this frame's
                // raycast.
                anchorHit.point = _lockedAnchorPosition;
                _goodAnchorPlaceField?.SetValue(__instance, anchorHit);

                // Cancel creation if the locked green target is now beyond
                // the blue range from the character.
                Character holder = currentItem.holderCharacter;
                if (holder != null)
                {
                    Vector3 charPos = GetCharacterPosition(holder);
                    // Measured from the same raised ground point that the transpiled distance
                    // checks use, so the cancel and the preview agree.
                    float distToTarget = Vector3.Distance(_lockedAnchorPosition, charPos);
                    if (distToTarget > BLUE_PREVIEW_RANGE)
                    {
                        // Cancelling clears progress, destroys the anchor object immediately and
                        // resets every field that marked the spot valid, so the next frame starts
                        // with no anchor.
                        _itemOverrideProgressField?.SetValue(currentItem, 0f);
                        _itemOverrideForceProgressField?.SetValue(currentItem, false);
                        if (ropeAnchor != null)
                            UnityEngine.Object.DestroyImmediate(((RopeAnchor)ropeAnchor).gameObject);
                        _ropeAnchorField?.SetValue(__instance, null);
                        _goodAnchorPlaceField?.SetValue(__instance, null);
                        _timeWithGoodAnchorField?.SetValue(__instance, 0f);
                        _releaseCheckField?.SetValue(__instance, false);
                        _isCasting = false;
                    }
                }
            }

            // Once release has been seen and the anchor object is gone, the cast is over, and the
            // next anchor will lock a fresh point.
            if (_isCasting && releaseCheck && ropeAnchor == null)
            {
                _isCasting = false;
            }
        }

        // Restore camera position at the end of the frame
        private static System.Collections.IEnumerator RestoreCameraPosition(Vector3 originalPos)
        {
            // WaitForEndOfFrame resumes once this frame is done, so the camera keeps the
            // overridden height for the rest of this frame and is back before the next prefix.
            yield return new WaitForEndOfFrame();
            // Checked again because the camera may be gone when the coroutine resumes.
            if (MainCamera.instance != null)
            {
                MainCamera.instance.transform.position = originalPos;
            }
        }

        /// <summary>
        /// Returns the point from which the distance check should be calculated:
        /// the ground position below the character lifted by VERTICAL_OFFSET.
        /// </summary>
        public static Vector3 GetDistancePoint(Character character)
        {
            // Must stay static and take exactly one Character, since the transpiler calls it by
            // name in place of the Center getter.
            return GetCharacterPosition(character);
        }

        /// <summary>
        /// Calculates the character position using the ground position as base,
        /// then adds VERTICAL_OFFSET to Y only.
        /// </summary>
        private static Vector3 GetCharacterPosition(Character character)
        {
            // A null character maps to the world origin.
            if (character == null) return Vector3.zero;

            // Get ground position as base
            Vector3 groundPos = GetGroundPosition(character);

            // Add fixed vertical offset
            return groundPos + Vector3.up * VERTICAL_OFFSET;
        }

        /// <summary>
        /// Gets Head (index 0) via reflection. Falls back to Center if not found.
        /// </summary>
        private static Vector3 GetBodypartPosition(Character character)
        {
            if (_getBodypartMethod == null)
                return character.Center;

            try
            {
                var bodypart = _getBodypartMethod.Invoke(character, new object[] { BodypartType.Head }) as Bodypart;
                if (bodypart != null && bodypart.transform != null)
                    return bodypart.transform.position;
            }
            catch { }

            return character.Center;
        }

        /// <summary>
        /// Calculates ground position by casting downward from the character's
        /// Center to find the terrain below.
        /// </summary>
        private static Vector3 GetGroundPosition(Character character)
        {
            // Use Center position as base for ground calculation
            Vector3 center = character.Center;

            // Ground more than 3 units below Center is found by neither raycast, and the point
            // then falls back to 0.8 below Center.
            float checkDistance = 3.0f;

            // Try to find ground with a simple raycast downward
            RaycastHit hit = HelperFunctions.LineCheck(
                center,
                center + Vector3.down * checkDistance,
                HelperFunctions.LayerType.TerrainMap,
                0.0f,
                QueryTriggerInteraction.Ignore
            );

            // If we hit ground
            if (hit.collider != null)
            {
                // Use the hit point (terrain surface) as ground reference
                return hit.point + Vector3.up * 0.1f;
            }

            // Fallback: try Physics.Raycast
            RaycastHit fallbackHit;
            // Second attempt uses Physics.Raycast's default layer mask, which covers surfaces that
            // are not on the terrain map layer.
            if (Physics.Raycast(center, Vector3.down, out fallbackHit, checkDistance))
            {
                // Both raycast paths lift the hit point by 0.1, so together with VERTICAL_OFFSET
                // the distance point sits 0.17 above the surface.
                return fallbackHit.point + Vector3.up * 0.1f;
            }

            // Last resort: use center position
            return character.Center - Vector3.up * 0.8f;
        }
    }
}
