/*
 * A per-character component that works only on the owning client. It builds dizziness from
 * sustained speed above 7, drains it after 7 seconds of rest or while passed out, and triggers
 * random falls once it passes 0.25. It sends the value to other clients at most once a second.
 * Each frame, Update refreshes grounded and climbing state and restores stamina when a pass-out
 * ends. It then either only decays dizziness, when DizzinessConsts reports it disabled, or runs
 * gain, recovery and the stumble check; finally it clamps stamina. Instances register in
 * TrackerCache under the character's instance ID, and the Rigidbody is found once and cached.
 */
using System;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;

namespace coopPlus
{
    public class DizzinessTracker : MonoBehaviour
    {
        private float sustainedVelocityTimer = 0f;
        private float lastHighVelocityTime = 0f;
        private Rigidbody _cachedRb;
        private float _stumbleCooldown = 2f; // seconds between possible stumbles
        /// <summary>
        /// Starting at -999 means the very first stumble check is never blocked by the cooldown.
        /// </summary>
        private float _lastStumbleTime = -999f;
        public Character character;
        public float dizzinessValue = 0f;
        public float restTimer = 0f;
        public bool isGrounded = false;
        public bool isClimbing = false;
        private bool wasFullyPassedOut = false;

        private float lastSyncSent = 0f;
        private const float SYNC_INTERVAL = 0.2f;
        private const float SYNC_VALUE_THRESHOLD = 0.025f;
        private int _cacheId;
        private void CheckForStumble(float dizziness)
        {
            // No stumble can happen below 0.25 dizziness.
            if (dizziness < 0.25f) return;
            if (Time.time - _lastStumbleTime < _stumbleCooldown) return;

            // Chance scales with dizziness (stronger at higher dizziness)
            float intensity = dizziness - 0.25f;                    // 0 at 25%, 0.75 at 100%
            // The chance grows as a 1.5 power of the scaled intensity, up to 0.15 per 60 Hz frame.
            // Example at 0.625: intensity 0.375, ratio 0.5, 0.5^1.5 ≈ 0.354, times 0.15 gives
            // about 0.053.
            float baseChance = Mathf.Pow(intensity / 0.75f, 1.5f) * 0.15f; // 0 → 0.15 at max
            // Scaling by deltaTime × 60 keeps the chance per second roughly the same at any frame
            // rate. At 30 fps (dt ≈ 0.033) each frame's chance roughly doubles.
            float chance = baseChance * Time.deltaTime * 60f;         // adjust for framerate

            if (UnityEngine.Random.value < chance)
            {
                // The fall lasts from 0.15 s at 0.25 dizziness up to 0.6 s at 1.0, then gets a
                // random ±20%.
                float duration = Mathf.Lerp(0.15f, 0.6f, (dizziness - 0.25f) / 0.75f);
                duration *= UnityEngine.Random.Range(0.8f, 1.2f);     // small variation

                CharacterFallHelper.TriggerFall(character, duration, 0f);
                // The cooldown restarts only after a stumble actually fires.
                _lastStumbleTime = Time.time;

                if (DizzinessConsts.DebugMode)
                {
                    DizzinessConsts.Logger.LogInfo($"STUMBLE! Duration: {duration:F2}s, Dizziness: {dizziness:F2}");
                }
            }
        }
        /// <summary>
        /// Resting means not climbing and moving slower than 7, the same speed at which gain
        /// begins. With no Rigidbody the character never counts as resting.
        /// </summary>
        public bool IsResting => !isClimbing && PlayerRb != null && PlayerRb.linearVelocity.magnitude < DizzinessConsts.SPEED_THRESHOLD;

        /// <summary>
        /// A static lookup that shares the tracker's cached Rigidbody, so the child search runs
        /// once per tracker. Without a tracker it searches on every call.
        /// </summary>
        public static Rigidbody GetPlayerRigidbody(Character c)
        {
            if (c == null) return null;

            // Prefer cached Rigidbody on DizzinessTracker if present
            var tracker = c.GetComponent<DizzinessTracker>();
            if (tracker != null)
            {
                if (tracker._cachedRb != null)
                    return tracker._cachedRb;

                // lazily cache once on first request
                tracker._cachedRb = c.GetComponentInChildren<Rigidbody>();
                return tracker._cachedRb;
            }

            // Fallback if no tracker for some reason
            return c.GetComponentInChildren<Rigidbody>();
        }

        private void Awake()
        {
            character = GetComponent<Character>();
            if (character != null)
            {
                // The instance ID is stored so OnDestroy unregisters with the same key it
                // registered with.
                _cacheId = character.GetInstanceID();
                TrackerCache.Register(_cacheId, this);
            }
        }

        private void OnDestroy()
        {
            TrackerCache.Unregister(_cacheId, this);
        }

        private bool IsSkeleton()
        {
            if (character == null || character.data == null)
                return false;

            if (character.data.isSkeleton && !character.data.dead && !character.data.fullyPassedOut) return true;
            return false;
        }

        private void Update()
        {
            // Remote copies do nothing here; their value changes only through the sync RPC.
            if (character == null || !character.IsLocal) return;

            // Cache grounded/climbing state
            isGrounded = DetectGrounded();
            isClimbing = DetectClimbing();

            // Restore stamina after recovering from pass-out
            bool isCurrentlyPassedOut = character.data.fullyPassedOut;
            // Compares against the flag saved last frame, so stamina is refilled exactly once, on
            // the frame the pass-out ends.
            if (wasFullyPassedOut && !isCurrentlyPassedOut)
            {
                float max = character.GetMaxStamina();
                // The refill is skipped when max stamina is effectively zero.
                if (max > 0.001f)
                {
                    character.data.currentStamina = max;
                    DizzinessConsts.Logger.LogInfo($"Recovered from pass-out: stamina restored to {max:F2}");
                }
            }
            wasFullyPassedOut = isCurrentlyPassedOut;

            if (DizzinessConsts.IsDizzinessDisabled())
            {
                // Only decay, don't accumulate
                if (dizzinessValue > 0f)
                {
                    // While dizziness is disabled it drains at 0.05 per second, so a full bar
                    // clears in 20 s. No gain or stumbles happen in this branch.
                    dizzinessValue = Mathf.Max(0f, dizzinessValue - 0.05f * Time.deltaTime);
                    MaybeSendSync();
                }
            }
            else
            {
                // Normal path
                UpdateLocalDizziness();
                CheckForStumble(dizzinessValue);
                MaybeSendSync();
            }

            // Clamp stamina after all dizziness logic has run
            character.ClampStamina();
        }

        private bool DetectGrounded()
        {
            CharacterData d = character.data;
            return d != null && d.isGrounded;
        }

        private bool DetectClimbing()
        {
            CharacterData d = character.data;
            return d != null && (d.isClimbing || d.isRopeClimbing || d.isVineClimbing);
        }

        private Rigidbody PlayerRb
        {
            get
            {
                if (_cachedRb == null && character != null)
                    _cachedRb = character.GetComponentInChildren<Rigidbody>();
                return _cachedRb;
            }
        }

        private bool IsInvincible()
        {
            Affliction aff;
            if (character == null || character.refs == null || character.refs.afflictions == null)
                return false;

            if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Invincibility, out aff))
                return true;

            if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.ScoutEffigy, out aff))
                return true;

            return false;
        }

        private void UpdateLocalDizziness()
        {
            if (IsResting && !character.data.fullyPassedOut)
            {
                restTimer += Time.deltaTime;
                // The rest timer stops at 7 s, the threshold recovery checks for.
                if (restTimer >= DizzinessConsts.REST_REQUIRED)
                {
                    restTimer = DizzinessConsts.REST_REQUIRED;
                }
            }
            else
            {
                // Moving at 7 or faster, climbing, or being passed out restarts the 7-second rest
                // wait. Passed-out recovery does not need the timer.
                restTimer = 0f;
            }

            // Gain and recovery both sit inside this check, so without a Rigidbody dizziness never
            // changes on this path.
            Rigidbody rb = PlayerRb;
            if (rb != null)
            {
                // Sustained fast movement → gain
                float speed = rb.linearVelocity.magnitude;

                if (speed > DizzinessConsts.SPEED_THRESHOLD)
                {
                    sustainedVelocityTimer += Time.deltaTime;
                    lastHighVelocityTime = Time.time;
                }
                else
                {
                    // Below 7 the timer drains twice as fast as it fills, so a short dip under the
                    // threshold only partly undoes the 0.25 s build-up.
                    sustainedVelocityTimer = Mathf.Max(0f, sustainedVelocityTimer - Time.deltaTime * 2f);
                }

                // Gain needs 0.25 s of net time above 7 and is blocked for invincible,
                // effigy-protected or living skeleton characters.
                if (!IsInvincible() && !IsSkeleton() &&
                    speed > DizzinessConsts.SPEED_THRESHOLD && sustainedVelocityTimer >= DizzinessConsts.SUSTAINED_VELOCITY_DELAY)
                {
                    float gainMult = DizzinessConsts.GetGainMultiplier();
                    float speedOverThreshold = speed - DizzinessConsts.SPEED_THRESHOLD;
                    // The gain is quadratic in the speed above 7. At speed 12 with multiplier 1, 5
                    // × 5 × 0.0012 gives 0.03 per second.
                    float gainRate = speedOverThreshold * speedOverThreshold * DizzinessConsts.DIZZINESS_GAIN_BASE * gainMult;

                    // With multiplier 1, the 0.2 per second cap is reached at about speed 19.9,
                    // since sqrt(0.2 / 0.0012) ≈ 12.9 above 7.
                    float capped = Mathf.Min(gainRate, DizzinessConsts.MAX_DIZZINESS_GAIN_PER_SECOND);

                    // Diminishing gain: the factor falls from 1 at zero dizziness to 0.1 at 0.8,
                    // and stays at 0.1 above that because Lerp clamps t. At 0.4 the factor is
                    // 0.55.
                    float diminishingFactor = Mathf.Lerp(1f, 0.1f, dizzinessValue / 0.8f); 

                    float actualGain = capped * diminishingFactor;
                    dizzinessValue = Mathf.Min(1f, dizzinessValue + actualGain * Time.deltaTime);

                    if (DizzinessConsts.DebugMode && actualGain > 0.01f)
                    {
                        DizzinessConsts.Logger.LogInfo($"Dizziness gain: raw={gainRate:F4}/s, capped={capped:F4}/s, actual={actualGain:F4}/s, dizziness={dizzinessValue:F3}");
                    }
                }

                // Rest recovery
                if (!IsSkeleton() && ((IsResting && restTimer >= DizzinessConsts.REST_REQUIRED) || character.data.fullyPassedOut))
                {
                    // Recovery runs at 0.025 per second, so full dizziness takes 40 s to clear.
                    dizzinessValue = Mathf.Max(0f, dizzinessValue - DizzinessConsts.RECOVERY_PER_SEC * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Because -1 lies outside 0–1, the first check always differs by at least the threshold,
        /// so the first eligible call sends.
        /// </summary>
        private float _lastSyncedValue = -1f;

        private void MaybeSendSync()
        {
            // At most one send attempt per second.
            if (Time.time - lastSyncSent < 1.0f) return;
            // Changes are measured against the last value actually sent, so slow drift builds up
            // and is sent once it totals 0.025.
            if (Mathf.Abs(dizzinessValue - _lastSyncedValue) < SYNC_VALUE_THRESHOLD) return;

            // The timestamp is set before the view and room checks, so attempts stay limited to
            // once a second even when offline.
            lastSyncSent = Time.time;

            PhotonView pv = character.GetComponent<PhotonView>();
            if (pv == null || !PhotonNetwork.InRoom) return;

            try
            {
                pv.RPC("Dizziness_RPC_Sync", RpcTarget.Others, dizzinessValue);
                // The value is recorded only after the RPC call returns, so a failed send is tried
                // again on a later interval.
                _lastSyncedValue = dizzinessValue;
            }
            catch (Exception ex)
            {
                DizzinessConsts.Logger.LogWarning($"RPC send failed: {ex.Message}");
            }
        }
    }
}
