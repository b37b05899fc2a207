/*
 * Rewrites Guidebook.OnEnable when the patch is applied, so every width or height setter call on a
 * Texture or RenderTexture goes to SetWidthSafe or SetHeightSafe instead. The static MethodInfo
 * fields hold both the original setters to match and the replacements to insert. The transpiler
 * compares each call operand against them and logs a warning when nothing matched.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace coopPlus;

/// <summary>
/// Rewrites the <c>Texture.width</c> / <c>height</c> and <c>RenderTexture.width</c> / <c>height</c>
/// setter calls in <c>Guidebook.OnEnable</c> to safe helpers. The helpers skip unchanged sizes
/// and release a created render texture before resizing it.
/// </summary>
[HarmonyPatch(typeof(Guidebook), "OnEnable")]
internal static class Guidebook_RenderTextureResize_Patch
{
    /// <summary>
    /// Takes the same stack arguments as the setter it replaces, the texture instance and then the
    /// int, so the call can be swapped without other IL changes; e.g. setting a width of 512 to 512
    /// returns before anything is released.
    /// </summary>
    private static void SetWidthSafe(Texture tex, int value)
    {
        if (tex == null || tex.width == value) return;
        // A created RenderTexture is released before its size changes.
        if (tex is RenderTexture rt && rt.IsCreated()) rt.Release();
        tex.width = value;
    }

    private static void SetHeightSafe(Texture tex, int value)
    {
        if (tex == null || tex.height == value) return;
        if (tex is RenderTexture rt && rt.IsCreated()) rt.Release();
        tex.height = value;
    }

    private static readonly MethodInfo TexSetWidth      = AccessTools.PropertySetter(typeof(Texture),       nameof(Texture.width));
    private static readonly MethodInfo TexSetHeight     = AccessTools.PropertySetter(typeof(Texture),       nameof(Texture.height));
    private static readonly MethodInfo RtSetWidth       = AccessTools.PropertySetter(typeof(RenderTexture), nameof(RenderTexture.width));
    private static readonly MethodInfo RtSetHeight      = AccessTools.PropertySetter(typeof(RenderTexture), nameof(RenderTexture.height));

    private static readonly MethodInfo SafeWidth  = AccessTools.Method(typeof(Guidebook_RenderTextureResize_Patch), nameof(SetWidthSafe));
    private static readonly MethodInfo SafeHeight = AccessTools.Method(typeof(Guidebook_RenderTextureResize_Patch), nameof(SetHeightSafe));

    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        int rewrites = 0;
        foreach (var ci in instructions)
        {
            // Both call and callvirt are matched, since the setter call may be emitted either way.
            if ((ci.opcode == OpCodes.Callvirt || ci.opcode == OpCodes.Call) && ci.operand is MethodInfo mi)
            {
                if (mi == TexSetWidth || mi == RtSetWidth)
                {
                    // The replacement is a static method, so the opcode is forced to call.
                    ci.opcode = OpCodes.Call;
                    ci.operand = SafeWidth;
                    rewrites++;
                }
                else if (mi == TexSetHeight || mi == RtSetHeight)
                {
                    ci.opcode = OpCodes.Call;
                    ci.operand = SafeHeight;
                    rewrites++;
                }
            }
            // Every instruction, rewritten or not, is yielded in order, so labels and the rest of
            // the method body stay as they were.
            yield return ci;
        }
        // Checked only after the whole method body has been enumerated.
        if (rewrites == 0)
            coopPlusPlugin.Logger?.LogWarning("[coopPlus/Guidebook] OnEnable resize calls not found; render-texture patch inactive");
    }
}
