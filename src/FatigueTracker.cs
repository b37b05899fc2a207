/*
 * Keeps a fatigue value between 0 and 1 for the local character. Harmony patches call
 * OnStaminaUsed after each successful stamina spend, and it adds fatigue scaled by an exertion
 * level. That level comes from a decaying running total of stamina spent and a smoothed usage
 * rate. Each Update, on the local character only, refreshes the movement flags, decays that total,
 * applies a throttled penalty at zero stamina, and subtracts recovery. Recovery is scaled by a
 * multiplier that falls with exertion and missing stamina and rises with resting or playing dead.
 * Trackers register in TrackerCache by the character's instance ID, and changed values go to other
 * players by RPC at most every 10 seconds.
 */
using Photon.Pun;
using System;
using Peak.Afflictions;
using UnityEngine;

namespace coopPlus;

/// <summary>
/// Expects a Character on the same GameObject, since Awake finds it with GetComponent and most
/// members read character.data without a null check.
/// </summary>
public class FatigueTracker : MonoBehaviour
{
    public Character character;

    /// <summary>
    /// Every write in this file keeps fatigue within 0–1 using Mathf.Min(1, …) or Mathf.Max(0, …),
    /// and the stamina-bar patch uses it directly as the fill fraction.
    /// </summary>
    public float fatigueValue;

    /// <summary>
    /// Holds the last result of CalculateRecoveryMultiplier, stored each Update; it starts at 1.
    /// </summary>
    public float currentRecoveryMultiplier;

    public bool isGrounded;

    public bool isClimbing;

    /// <summary>
    /// This is a Time.time deadline, so SetPlayingDead(true) lasts PLAY_DEAD_DURATION (4 s) unless
    /// the deadline is set back to 0.
    /// </summary>
    private float _playDeadEndTime = 0f;
    public bool IsPlayingDead => Time.time < _playDeadEndTime;

    /// <summary>
    /// Each read has a side effect: it blends the current rigidbody speed into _smoothedVelocity,
    /// keeping 95% of the old value and adding 5% of the new. Climbing or sprinting returns before
    /// that update. Example: starting from 0 at a steady 3 m/s, the average is 0.15 after one read
    /// and first drops below the 1.5 threshold's opposite side (passes 1.5) after about 14 reads.
    /// </summary>
    public bool IsResting
    {
        get
        {
            if (isClimbing) return false;

            if (character.data.isSprinting) return false;

            Rigidbody rb = PlayerRb;
            if (rb == null) return false;

            _smoothedVelocity = _smoothedVelocity * _velocitySmoothing + rb.linearVelocity.magnitude * (1f - _velocitySmoothing);
            return _smoothedVelocity < 1.5f;
        }
    }

    private float _lastValidStaminaUseTime;

    private const float PLAY_DEAD_DURATION = 4f;

    /// <summary>
    /// Running total of stamina spent. OnStaminaUsed raises it; UpdateStaminaWindow,
    /// OnExtraStaminaGained and AdjustExertion lower it, never below 0; ClearExertion zeroes it.
    /// Divided by 12, it gives the base part of CurrentExertionLevel.
    /// </summary>
    public float _staminaUsedInWindow;

    /// <summary>
    /// Smoothed stamina spent per second. Each spend moves it 20% toward usage divided by elapsed
    /// time, and after 1 s without use it falls toward 0.
    /// </summary>
    private float _staminaUsageRate;

    private float _lastStaminaTime;

    private float _staminaRateSmoothing = 0.2f;
    /// <summary>
    /// Starting at -1 means any fatigue between 0 and 1 differs from it by at least the threshold,
    /// so the first eligible check sends.
    /// </summary>
    private float _lastSyncedValue = -1f;
    private float _lastSyncSent;
    /// <summary>
    /// A sync goes out only when 10 s have passed since the last attempt and fatigue has moved at
    /// least 0.025 since the last successful send.
    /// </summary>
    private const float SYNC_INTERVAL = 10f;
    private const float SYNC_VALUE_THRESHOLD = 0.025f;
    private float _smoothedVelocity;
    private float _velocitySmoothing = 0.95f;
    /// <summary>
    /// Stored at Awake so OnDestroy can unregister under the same key without touching character.
    /// If character was null at Awake, nothing was registered, yet OnDestroy still calls Unregister
    /// with 0.
    /// </summary>
    private int _cacheId;
    private Rigidbody _cachedRb;

    /// <summary>
    /// True while the character has a Spores or Blizzard affliction; either one blocks fatigue gain
    /// from stamina use and the zero-stamina penalty.
    /// </summary>
    private bool HasSporesOrBlizzard()
    {
        if (character == null || character.refs?.afflictions == null) return false;
        if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Spores, out _)) return true;
        if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Blizzard, out _)) return true;
        return false;
    }

    private float GetCurrentMaxStamina()
    {
        // Max stamina is the part of the bar not taken by afflictions: a statusSum of 0.3 gives
        // 0.7, and a sum of 1 or more gives 0.
        return Mathf.Max(0f, 1f - character.refs.afflictions.statusSum);
    }

    private float GetStaminaPercentage()
    {
        float maxStamina = GetCurrentMaxStamina();
        // This guards the division below. A bar fully covered by afflictions reads as 0% stamina,
        // which yields the largest deficit penalty.
        if (maxStamina <= 0f) return 0f;

        float current = character.data.currentStamina;
        // Example: currentStamina 0.35 with a max of 0.7 gives 0.5; the caller clamps the result
        // to 0–1.
        return current / maxStamina;
    }

    /// <summary>
    /// Any true case here (skeleton, Spores/Blizzard, passed out, dead or ghost) blocks both
    /// fatigue from stamina use and the zero-stamina penalty.
    /// </summary>
    private bool IsImmuneToStaminaDrainFatigue()
    {
        if (character == null) return false;
        if (IsSkeleton()) return true;
        if (HasSporesOrBlizzard()) return true;
        if (character.data.fullyPassedOut || character.data.passedOut) return true;
        if (character.data.dead) return true;
        if (character.IsGhost) return true;
        return false;
    }

    private bool IsSkeleton()
    {
        if (character == null || character.data == null) return false;
        // Counts as a skeleton only while not dead and not fully passed out; the AddExtraStamina
        // patch repeats this same test.
        return character.data.isSkeleton && !character.data.dead && !character.data.fullyPassedOut;
    }
    private void Awake()
    {
        character = GetComponent<Character>();
        currentRecoveryMultiplier = 1f;
        // Starting at the current time makes the first OnStaminaUsed measure its rate from when
        // the tracker woke.
        _lastStaminaTime = Time.time;
        _smoothedVelocity = 0f;
        _lastValidStaminaUseTime = -1f;
        if (character != null)
        {
            _cacheId = character.GetInstanceID();
            // Registering makes this tracker reachable through TrackerCache.Fatigue, which the
            // stamina-use patch and the fatigue bar use to find it.
            TrackerCache.Register(_cacheId, this);
        }
    }
    private void OnDestroy()
    {
        TrackerCache.Unregister(_cacheId, this);
    }

    /// <summary>
    /// Finds the first Rigidbody under the character once and keeps it. A destroyed Unity object
    /// compares equal to null, so in that case it is looked up again.
    /// </summary>
    private Rigidbody PlayerRb {
        get {
            if (_cachedRb == null && character != null) _cachedRb = character.GetComponentInChildren<Rigidbody>();
            return _cachedRb;
        }
    }


    /// <summary>
    /// Uses the tracker's cached body when the character has a tracker; otherwise it searches the
    /// children on every call. A null character returns null.
    /// </summary>
    public static Rigidbody GetPlayerRigidbody(Character c)
    {
        if (c == null) return null;
        var tracker = c.GetComponent<FatigueTracker>();
        if (tracker != null) return tracker.PlayerRb;
        return c.GetComponentInChildren<Rigidbody>();
    }

    private bool IsTrulyOutOfStamina()
    {
        // Treats both the normal and the bonus bar as empty at or below 0.004, so tiny float
        // remainders still count as empty.
        return character.data.currentStamina <= 0.004f && character.data.extraStamina <= 0.004f;
    }

    /// <summary>
    /// Starting at -999 lets the first penalty pass the 2-second throttle immediately.
    /// </summary>
    private float _lastZeroStaminaFatigueTime = -999f;
    /// <summary>
    /// Adds a flat 0.025 fatigue, at most once every 2 s, when all of these hold: both bars are
    /// empty, stamina was used within the last second, outOfStaminaFor is non-zero, and last
    /// frame's total stamina was at most 0.005. Immune characters are skipped. Example: staying at
    /// empty for 10 s adds about 5 × 0.025 = 0.125.
    /// </summary>
    private void UpdateZeroStaminaPenalty()
    {
        if (!IsTrulyOutOfStamina()) return;
        bool isRealExertion = character.data.sinceUseStamina <= 1.0f;
        bool isOutOfStaminaTimerRunning = character.data.outOfStaminaFor != 0f;
        bool wasEmptyLastFrame = character.data.lastFrameTotalStamina <= 0.005f;
        if (!IsImmuneToStaminaDrainFatigue() && isRealExertion && isOutOfStaminaTimerRunning && wasEmptyLastFrame)
        {
            if (Time.time - _lastZeroStaminaFatigueTime < FatigueConsts.ZERO_STAMINA_FATIGUE_INTERVAL) return;
            _lastZeroStaminaFatigueTime = Time.time;
            fatigueValue = Mathf.Min(1f, fatigueValue + FatigueConsts.ZERO_STAMINA_FATIGUE);
            if (FatigueConsts.DebugMode)
                FatigueConsts.Logger?.LogInfo($"[coopPlus/Fatigue] ZERO_STAMINA_FATIGUE fired: +{FatigueConsts.ZERO_STAMINA_FATIGUE:F3} fatigue (now {fatigueValue:F3})");
        }
    }

    /// <summary>
    /// First updates the smoothed rate and the running total. Unless fatigue is blocked, it then
    /// adds usage × a rate lerped from 0.0125 to 0.125 by CurrentExertionLevel ×
    /// FatigueConsts.GetGainMultiplier(). Example: usage 0.1 at exertion 0.5 gives 0.1 × 0.06875 =
    /// 0.006875 before the gain multiplier.
    /// </summary>
    public void OnStaminaUsed(float usage)
    {
        if (usage <= 0) return;

        float now = Time.time;
        float delta = now - _lastStaminaTime;

        bool isClimbingAction = character.data.isClimbing || character.data.isRopeClimbing || character.data.isVineClimbing;

        bool isValidExertionWindow = false;

        if (character.data.isSprinting)
        {
            isValidExertionWindow = true;
        }
        else if (isClimbingAction)
        {
            isValidExertionWindow = true;
        }
        else if (character.data.sinceJump < 0.1f)
        {
            isValidExertionWindow = true;
        }

        if (isValidExertionWindow)
        {
            _lastValidStaminaUseTime = now;
        }

        // The 0.016 s floor bounds the instant rate when delta is 0 or tiny: usage 0.02 with delta
        // 0 gives 1.25 per second, and the smoothed rate then moves 20% of the way toward it.
        float instantRate = usage / Mathf.Max(0.016f, delta);
        _staminaUsageRate = Mathf.Lerp(_staminaUsageRate, instantRate, _staminaRateSmoothing);

        _staminaUsedInWindow += usage;
        // UpdateStaminaWindow measures idle time from this stamp, so any spend postpones the decay
        // of the total and of the rate.
        _lastStaminaTime = now;

        bool fatigueBlocked = HasSporesOrBlizzard()
            || IsSkeleton()
            || FatigueAfflictionHandler.IsFatigueBlocked(character)
            || IsImmuneToStaminaDrainFatigue();

        if (!fatigueBlocked)
        {
            float consumptionRate = Mathf.Lerp(
                FatigueConsts.BASE_EXERTION_RATE,
                FatigueConsts.MAX_EXERTION_RATE,
                CurrentExertionLevel
            );

            float baseFatigueGain = usage * consumptionRate;
            float finalFatigueGain = baseFatigueGain * FatigueConsts.GetGainMultiplier();

            // Fatigue is capped at 1 because the bar patch multiplies the full bar width by it.
            if (finalFatigueGain > 0f)
            {
                fatigueValue = Mathf.Min(1f, fatigueValue + finalFatigueGain);
            }
        }
    }

    /// <summary>
    /// Combines two parts and caps the sum at 1. The running total gives a base score of 1 at 12.
    /// The rate adds nothing below 0.25 per second and reaches its 0.6 cap at 1.15 per second.
    /// Example: a total of 6 and a rate of 0.7 give 0.5 + 0.5 × 0.6 = 0.8.
    /// </summary>
    public float CurrentExertionLevel
    {
        get
        {
            float baseScore = Mathf.Clamp01(_staminaUsedInWindow / FatigueConsts.MAX_STAMINA_FOR_EXERTION);
            float rateScore = Mathf.Clamp01((_staminaUsageRate - 0.25f) / 0.9f) * 0.6f;
            return Mathf.Min(1f, baseScore + rateScore);
        }
    }

    public void OnExtraStaminaGained(float amount)
    {
        if (amount <= 0) return;
        // Example: +0.5 bonus stamina removes about 0.6 from the running total, floored at 0.
        float addedExertion = amount * FatigueConsts.EXTRA_STAMINA_EXERTION_RELIEF_RATIO;
        _staminaUsedInWindow = Mathf.Max(0f, _staminaUsedInWindow - addedExertion);
    }

    public void ClearExertion()
    {
        _staminaUsedInWindow = 0f;
    }

    public void AdjustExertion(float amount)
    {
        if (amount == 0) return;
        _staminaUsedInWindow = Mathf.Max(0f, _staminaUsedInWindow + amount);
    }

    /// <summary>
    /// Passing true starts or restarts the 4-second window from now. Passing false ends it at once,
    /// since Time.time is already past a deadline of 0.
    /// </summary>
    public void SetPlayingDead(bool playing)
    {
        if (playing)
            _playDeadEndTime = Time.time + PLAY_DEAD_DURATION;
        else
            _playDeadEndTime = 0f;
    }

    private void UpdateStaminaWindow()
    {
        // After 0.5 s without spending, the total drains at about 0.046 per second, so a full 12
        // takes 260 s to clear. After 1 s idle, the rate drops toward 0 at 20 per second; a rate
        // of 2 is gone in 0.1 s.
        float timeSinceLastUse = Time.time - _lastStaminaTime;

        if (timeSinceLastUse > 0.5f)
        {
            float decay = Time.deltaTime * (FatigueConsts.MAX_STAMINA_FOR_EXERTION / FatigueConsts.EXERTION_WINDOW_SECONDS);
            _staminaUsedInWindow = Mathf.Max(0f, _staminaUsedInWindow - decay);
        }

        if (timeSinceLastUse > 1.0f)
        {
            _staminaUsageRate = Mathf.MoveTowards(_staminaUsageRate, 0f, Time.deltaTime * 20f);
        }
    }

    /// <summary>
    /// Starts at 1, subtracts exertion and the deficit penalty, adds 0.15 when resting, and clamps
    /// the result to 0–1. While playing dead it then multiplies by 1.66, so the result can reach
    /// 1.66. Passed out returns a flat 1. Example: exertion 0.3 at 50% stamina (penalty ≈0.336)
    /// while resting gives 0.514.
    /// </summary>
    private float CalculateRecoveryMultiplier()
    {
        if (character.data.passedOut || character.data.fullyPassedOut)
        {
            return 1f;
        }

        float mult = 1f;

        float baseDrain = Mathf.Clamp01(CurrentExertionLevel);
        mult -= baseDrain;

        float deficitPenalty = GetStaminaDeficitPenalty();
        // A NaN or infinite penalty is ignored, and a NaN or infinite final result falls back to
        // 1.
        if (!float.IsNaN(deficitPenalty) && !float.IsInfinity(deficitPenalty))
        {
            mult -= deficitPenalty;
        }

        // This is the single IsResting read per Update, which also advances its speed smoothing.
        if (IsResting)
        {
            mult += 0.15f;
        }

        mult = Mathf.Clamp(mult, 0f, 1f);

        if (IsPlayingDead && !float.IsNaN(mult))
            mult *= FatigueConsts.PLAY_DEAD_RECOVERY_MULTIPLIER;

        if (float.IsNaN(mult) || float.IsInfinity(mult)) mult = 1f;

        return mult;
    }

    /// <summary>
    /// The penalty grows with missing stamina as (1 − pct)^1.5 × 0.95: full stamina gives 0, half
    /// gives about 0.336, and empty gives 0.95.
    /// </summary>
    private float GetStaminaDeficitPenalty()
    {
        float pct = Mathf.Clamp01(GetStaminaPercentage());

        // No secondary-charge penalty scaling — full deficit penalty
        float baseFactor = Mathf.Pow(1f - pct, 1.5f) * 0.95f;
        return Mathf.Clamp01(baseFactor);
    }

    private void Update()
    {
        // Trackers on characters that are not local do nothing here, including sending syncs.
        if (character == null || !character.IsLocal) return;
        isGrounded = character.data.isGrounded;

        isClimbing = character.data.isClimbing || character.data.isRopeClimbing || character.data.isVineClimbing;

        // The decay of the running total and the zero-stamina penalty pause while passed out, but
        // recovery below still runs.
        if (!character.data.passedOut && !character.data.fullyPassedOut)
        {
            UpdateZeroStaminaPenalty();
            UpdateStaminaWindow();
        }

        float recoveryMultiplier = CalculateRecoveryMultiplier();

        currentRecoveryMultiplier = recoveryMultiplier;
        // Skeletons never recover fatigue here.
        if (fatigueValue > 0f && !IsSkeleton())
        {
            // At a multiplier of 1, a full bar takes 625 s to clear; at the play-dead peak of
            // 1.66, it takes about 376 s.
            float baseRecovery = FatigueConsts.BASE_RECOVERY_RATE * recoveryMultiplier;

            if (character.data.passedOut || character.data.fullyPassedOut)
            {
                // While passed out, recovery is at least the full 0.0016 per second, whatever the
                // multiplier.
                baseRecovery = Mathf.Max(baseRecovery, FatigueConsts.BASE_RECOVERY_RATE);
            }

            if (baseRecovery > 0f)
            {
                float decrease = baseRecovery * Time.deltaTime;
                fatigueValue = Mathf.Max(0f, fatigueValue - decrease);

            }
        }

        MaybeSendSync();
    }

    /// <summary>
    /// _lastSyncSent is set before the PhotonView and room check, so a tick outside a room still
    /// waits another 10 s. _lastSyncedValue is set only after the RPC call returns without
    /// throwing, so a failed send is retried after the interval.
    /// </summary>
    private void MaybeSendSync()
    {
        if (Time.time - _lastSyncSent < SYNC_INTERVAL) return;
        if (Mathf.Abs(fatigueValue - _lastSyncedValue) < SYNC_VALUE_THRESHOLD) return;
        _lastSyncSent = Time.time;
        PhotonView view = character.GetComponent<PhotonView>();
        if (view == null || !PhotonNetwork.InRoom) return;
        try
        {
            view.RPC("Fatigue_RPC_Sync", RpcTarget.Others, fatigueValue);
            _lastSyncedValue = fatigueValue;
        }
        catch (Exception ex)
        {
            FatigueConsts.Logger.LogWarning("RPC send failed: " + ex.Message);
        }
    }
}
