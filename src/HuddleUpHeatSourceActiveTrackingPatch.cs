/*
 * Gives the local player extra stamina for staying near other characters' heat emitters at night.
 * The Update postfix runs once per emitter per frame. The first call in a new frame measures how
 * far the local character's cold fell since the previous frame and credits that drop to each
 * emitter that was in range during the previous frame; later calls record the emitters in range
 * this frame. HuddleUpState holds the per-target and per-source stacks, the last-active times used
 * for cleanup, and the night check.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace coopPlus;

/// <summary>
/// Stamina reward for huddling. Each frame the local character's cold drops while within radius
/// of another character's heat emission, the reduction is accrued per (target, source) pair in
/// <see cref="HuddleUpState.ColdReductionTracker"/>. Once a pair's stack reaches 0.025, the
/// target gains 0.0042 extra stamina and the stack resets to 0.
/// </summary>
[HarmonyPatch(typeof(CharacterHeatEmission), "Update")]
internal static class CharacterHeatEmission_Patch
{
    /// <summary>
    /// Reads the private character field to find which character owns the emitter.
    /// </summary>
    private static readonly AccessTools.FieldRef<CharacterHeatEmission, Character> CharacterRef =
        AccessTools.FieldRefAccess<CharacterHeatEmission, Character>("character");

    /// <summary>
    /// Frame in which BeginFrame last ran; -1 means it has never run.
    /// </summary>
    private static int _sampleFrame = -1;
    /// <summary>
    /// -1 means no cold reading has been taken yet.
    /// </summary>
    private static float _lastCold = -1f;
    /// <summary>
    /// Emitters found in range during the last frame, keyed by their instance ID.
    /// </summary>
    private static Dictionary<int, Character> _inRangePrev = new Dictionary<int, Character>();
    private static Dictionary<int, Character> _inRangeCur = new Dictionary<int, Character>();
    private static Character _sampleTarget;

    [HarmonyPostfix]
    private static void Postfix(CharacterHeatEmission __instance)
    {
        Character sourceChar = CharacterRef.Invoke(__instance);
        if (sourceChar == null) return;
        Character local = Character.localCharacter;
        // An emitter on the local character itself never counts.
        if (local == null || sourceChar == local) return;

        CharacterAfflictions afflictions = local.refs != null ? local.refs.afflictions : null;
        if (afflictions == null) return;

        // The emitter component's instance ID, not a Photon view ID, keys both the activity times
        // and the per-source stacks.
        int sourceId = __instance.GetInstanceID();
        HuddleUpState.UpdateHeatSourceActivity(sourceId);

        int frame = Time.frameCount;
        // Whichever emitter updates first in a frame triggers BeginFrame, so the cold change is
        // measured once per frame.
        if (frame != _sampleFrame)
            BeginFrame(local, afflictions, frame);

        float dist = Vector3.Distance(__instance.transform.position, local.Center);
        // Strict comparison: an emitter at exactly its radius is not recorded.
        if (dist >= __instance.radius) return;
        if (!HuddleUpState.IsRewardActive()) return;

        _inRangeCur[sourceId] = sourceChar;
    }

    private static void BeginFrame(Character local, CharacterAfflictions afflictions, int frame)
    {
        float currentCold = afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold);
        // A drop counts only when the previous sample was taken in the frame just before, for the
        // same local character; e.g. cold 0.30 last frame and 0.28 now gives 0.02, while a skipped
        // frame or a new character gives 0.
        float reduction = (_sampleFrame == frame - 1 && _sampleTarget == local && _lastCold >= 0f)
            ? _lastCold - currentCold
            : 0f;

        // Swap buffers; cur becomes empty for this frame, prev holds last frame's matches.
        Dictionary<int, Character> swap = _inRangeCur;
        _inRangeCur = _inRangePrev;
        _inRangeCur.Clear();
        _inRangePrev = swap;

        _sampleFrame = frame;
        _sampleTarget = local;
        _lastCold = currentCold;

        // A drop of 0.001 or less, or a rise in cold, credits nothing.
        if (reduction <= 0.001f) return;
        if (_inRangePrev.Count == 0) return;
        if (!HuddleUpState.IsRewardActive()) return;
        if (local.photonView == null) return;

        // The full drop goes to every emitter in range, so two nearby characters each receive the
        // whole 0.02, not half of it.
        foreach (var kv in _inRangePrev)
            Credit(local, kv.Value, kv.Key, reduction);
    }

    private static void Credit(Character target, Character giver, int sourceId, float reduction)
    {
        // Stacks are keyed first by the target's Photon ViewID and then by the emitter's instance
        // ID.
        int targetViewId = target.photonView.ViewID;
        var perPair = HuddleUpState.ColdReductionTracker;
        if (!perPair.TryGetValue(targetViewId, out var perSource))
            perPair[targetViewId] = perSource = new Dictionary<int, float>();

        perSource.TryGetValue(sourceId, out float before);
        float stack = before + reduction;
        perSource[sourceId] = stack;

        if (HuddleUpConsts.DebugMode)
            HuddleUpConsts.Logger?.LogInfo($"[coopPlus/HuddleUp] {giver?.characterName} → {target.characterName}: " +
                $"reduced cold {reduction:F3} (total {stack:F3}/{HuddleUpConsts.REQUIRED_COLD_REDUCTION:F2})");

        // E.g. drops of 0.01 per frame reach 0.03 on the third frame; the stack then resets to 0,
        // so the 0.005 over the threshold is lost, and 0.0042 stamina is added.
        if (stack >= HuddleUpConsts.REQUIRED_COLD_REDUCTION)
        {
            perSource[sourceId] = 0f;
            target.AddExtraStamina(HuddleUpConsts.STAMINA_REWARD);
            if (HuddleUpConsts.DebugMode)
                HuddleUpConsts.Logger?.LogInfo($"[coopPlus/HuddleUp] {target.characterName} gained {HuddleUpConsts.STAMINA_REWARD:F2} bonus stamina from huddling with {giver?.characterName}");
        }
    }
}

/// <summary>
/// Per-source last-active tracking. Cleans up heat sources that have been inactive for longer
/// than 30 seconds, checked every 3600 frames.
/// </summary>
public static class HuddleUpState
{
    public static readonly Dictionary<int, Dictionary<int, float>> ColdReductionTracker = new();
    private static readonly Dictionary<int,  float>               _heatSourceLastActiveTime = new();

    /// <summary>
    /// Called on every emitter update, whether or not the emitter is in range.
    /// </summary>
    public static void UpdateHeatSourceActivity(int sourceId)
        => _heatSourceLastActiveTime[sourceId] = Time.time;

    public static void CleanupIfDue()
    {
        // Runs only on frames whose number is a multiple of 3600.
        if (Time.frameCount % HuddleUpConsts.CLEANUP_INTERVAL_FRAMES != 0) return;
        float now = Time.time;
        List<int> stale = null;
        foreach (var kv in _heatSourceLastActiveTime)
        {
            // IDs are collected first because removing entries from a dictionary while enumerating
            // it would throw.
            if (now - kv.Value > HuddleUpConsts.SOURCE_STALE_SECONDS) { stale ??= new List<int>(); stale.Add(kv.Key); }
        }
        if (stale == null) return;
        foreach (int id in stale)
        {
            _heatSourceLastActiveTime.Remove(id);
            // Removes the source's stack from every target.
            foreach (var perPair in ColdReductionTracker.Values) perPair.Remove(id);
        }
        if (HuddleUpConsts.DebugMode) HuddleUpConsts.Logger?.LogInfo($"[coopPlus/HuddleUp] Cleaned up {stale.Count} stale heat sources");
    }

    public static bool IsRewardActive()
    {
        if (DayNightManager.instance == null) return false;
        // Night means isDay is below 0.5.
        return DayNightManager.instance.isDay < 0.5f;
    }
}
