/*
 * Checks the dizziness mechanic end to end: a fresh level from Host.EnterLevel, then either a fast
 * slide via Slide or a direct write to DizzinessTracker.dizzinessValue, then frames run through
 * EngineLoop.Run or EngineLoop.Step. The assertions then read what the value drives: ragdoll
 * control, movement speed, look sway, movement input, jumping, the HUD bar from
 * DizzinessBarInjector and the Chaos affliction. Several tests change shared statics
 * (Ascents.etcDamageMultiplier, the Random seed) to pin the gain rate or make random rolls
 * repeatable.
 */
using System.Collections.Generic;
using System.Linq;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    public class DizzinessTests
    {
        private static DizzinessTracker Dizzy(Character p) => p.GetComponent<DizzinessTracker>();

        // The player slides down a slope too steep to stand on, at the given speed.
        private static void Slide(Character p, float speed)
        {
            p.data.isSliding = true;
            // Every ragdoll part gets the same velocity along z, so whichever parts are read, the
            // player moves at the given speed.
            foreach (Bodypart part in p.refs.ragdoll.partList) part.Rig.linearVelocity = new Vector3(0f, 0f, speed);
        }

        [Fact]
        public void SlidingFastMakesThePlayerDizzyWhichTakesControlAndShowsOnTheHud()
        {
            Character p = Host.EnterLevel();
            Slide(p, 12f);
            EngineLoop.Run(8f);

            float d = Dizzy(p).dizzinessValue;
            Assert.InRange(d, 0.3f, 0.7f);
            Assert.True(p.data.ragdollControlClamp < 1f && p.refs.movement.movementModifier < 1f);
            // The bar is expected at about 400 units per whole dizziness; for example d = 0.5 must
            // give a size between 199 and 200.
            Assert.InRange(DizzinessBarInjector.injectedBar.size, 400f * d - 1f, 400f * d);
        }

        [Theory]
        [InlineData(12f, 0.5f, 1f)]
        [InlineData(9f, 1f, 3f)]
        [InlineData(11f, 2f, 5f)]
        public void SustainedSpeedGainsAtTheQuadraticRateTimesAscentStepAndDiminishingFactor(float speed, float ascent, float step)
        {
            Character p = Host.EnterLevel();
            Ascents.etcDamageMultiplier = ascent;
            Dizzy(p).dizzinessValue = 0.4f;
            Slide(p, speed);
            // The first 0.2 s at speed add nothing, as the next assertion shows, so the rate is
            // only sampled once the speed has been held a little longer.
            EngineLoop.Run(0.2f);
            Assert.Equal(0.4f, Dizzy(p).dizzinessValue);

            EngineLoop.Run(0.2f);
            float before = Dizzy(p).dizzinessValue;
            EngineLoop.Step();
            // The one-frame change is scaled by 60, which treats a step as 1/60 s and gives a
            // per-second rate.
            float rate = (Dizzy(p).dizzinessValue - before) * 60f;
            float over = speed - 7f;
            // Worked case for the first row: speed 12 exceeds 7 by 5, 25 * 0.0012 = 0.03 per
            // second at step 1, and Lerp(1, 0.1, 0.4 / 0.8) is 0.55, so about 0.0165 per second.
            Assert.Equal(over * over * 0.0012f * step * Mathf.Lerp(1f, 0.1f, before / 0.8f), rate, 4);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void InvincibleEffigyProtectedOrLivingSkeletonPlayersGainNone(int guard)
        {
            Character p = Host.EnterLevel();
            // guard picks one of three protections: invincibility, the scout effigy, or being a
            // skeleton.
            if (guard == 0) p.refs.afflictions.AddAffliction(new Affliction_Invincibility());
            if (guard == 1) p.refs.afflictions.AddAffliction(new Affliction_ScoutEffigy());
            if (guard == 2) p.data.isSkeleton = true;
            Slide(p, 15f);
            EngineLoop.Run(2f);
            Assert.Equal(0f, Dizzy(p).dizzinessValue);
        }

        [Fact]
        public void RestRecoversAfterSevenSecondsOffOnlyDecaysAndPassOutEndRefillsStamina()
        {
            Character p = Host.EnterLevel();
            DizzinessTracker t = Dizzy(p);
            t.dizzinessValue = 0.5f;
            EngineLoop.Run(6.9f);
            // Nothing is recovered in the first 6.9 s of rest.
            Assert.Equal(0.5f, t.dizzinessValue);
            EngineLoop.Run(4f);
            // Recovery starts after 7 s, and the 3.9 s after that must remove between 0.096 and
            // 0.099.
            Assert.InRange(t.dizzinessValue, 0.401f, 0.404f);

            float rested = t.dizzinessValue;
            Ascents.etcDamageMultiplier = 0f;
            Slide(p, 15f);
            EngineLoop.Run(2f);
            // With the gain switched off by setting 0, even a fast slide only lowers dizziness, by
            // exactly 0.1 over these 2 s.
            Assert.Equal(rested - 0.1f, t.dizzinessValue, 4);

            p.data.currentStamina = 0f;
            p.data.fullyPassedOut = true;
            EngineLoop.Step();
            // fullyPassedOut is held for one frame and cleared the next; the frame it ends must
            // refill current stamina to GetMaxStamina.
            p.data.fullyPassedOut = false;
            EngineLoop.Step();
            Assert.Equal(p.GetMaxStamina(), p.data.currentStamina, 2);
        }

        [Fact]
        public void StumblesAboveAQuarterComeThroughTheGamesFallAtMostEveryTwoSeconds()
        {
            Character p = Host.EnterLevel();
            // A fixed seed makes the random stumble rolls repeat from run to run.
            Random.InitState(7);
            var falls = new List<(float at, float seconds)>();
            void Watch(float seconds)
            {
                for (int i = 0; i < seconds * 60; i++)
                {
                    bool down = p.data.fallSeconds > 0f;
                    EngineLoop.Step();
                    // A fall is recorded only on the frame fallSeconds turns positive, so one fall
                    // that lasts many frames counts once.
                    if (!down && p.data.fallSeconds > 0f) falls.Add((Time.time, p.data.fallSeconds));
                }
            }
            Dizzy(p).dizzinessValue = 0.25f;
            Watch(2f);
            // At exactly 0.25 no stumble may happen, since stumbles need a value above a quarter.
            Assert.Empty(falls);

            Dizzy(p).dizzinessValue = 0.9f;
            Watch(6f);
            Assert.InRange(falls.Count, 2, 3);
            Assert.All(falls.Zip(falls.Skip(1)), f => Assert.True(f.Second.at - f.First.at >= 1.999f));
            // Over 6 s with a 2 s minimum gap there can be 2 or 3 falls, and each must last 0.41
            // to 0.65 s.
            Assert.All(falls, f => Assert.InRange(f.seconds, 0.41f, 0.65f));
        }

        [Theory]
        [InlineData(0.15f, 1f, 1f)]
        [InlineData(0.575f, 0.65f, 0.85f)]
        [InlineData(1f, 0.3f, 0.7f)]
        public void RagdollControlAndSpeedFollowTheCurve(float dizziness, float control, float speed)
        {
            Character p = Host.EnterLevel();
            Dizzy(p).dizzinessValue = dizziness;
            EngineLoop.Step();
            Assert.Equal(control, p.data.ragdollControlClamp, 4);
            Assert.Equal(speed, p.refs.movement.movementModifier, 4);
        }

        [Fact]
        public void DizzinessSwaysTheViewAndHoldsJittersAndShakesMovementInput()
        {
            Character p = Host.EnterLevel();
            DizzinessTracker t = Dizzy(p);
            Vector2 Move(Vector2 device)
            {
                p.input.movementInput = device;
                EngineLoop.Step();
                return p.input.movementInput;
            }
            t.dizzinessValue = 0.05f;
            EngineLoop.Run(1f);
            // At 0.05 the view does not sway at all.
            Assert.Equal(Vector2.zero, p.data.lookValues);
            t.dizzinessValue = 0.1f;
            // At 0.1 input still passes through unchanged.
            Assert.Equal(Vector2.right, Move(Vector2.right));
            Assert.Equal(Vector2.up, Move(Vector2.up));

            t.dizzinessValue = 0.15f;
            Assert.Equal(Vector2.up, Move(Vector2.up));
            // At 0.15 an input, once taken, is held for at least the next 30 frames even though
            // the device now reports right.
            Assert.All(Enumerable.Range(0, 30).Select(_ => Move(Vector2.right)), m => Assert.Equal(Vector2.up, m));
            // The held input must let go within the following 10 frames, so the hold is shorter
            // than 40 frames.
            Assert.Contains(Vector2.right, Enumerable.Range(0, 10).Select(_ => Move(Vector2.right)).ToList());
            Assert.NotEqual(Vector2.zero, p.data.lookValues);

            t.dizzinessValue = 0.25f;
            Vector2 jittered = Move(Vector2.right);
            // At 0.25 input is jittered, moved by more than zero but no more than 0.03.
            Assert.InRange(Vector2.Distance(jittered, Vector2.right), 1e-6f, 0.03f);
            p.input.movementInput = Vector2.zero;
            p.refs.movement.CameraLook();
            // With no device input, CameraLook adds no shake at 0.25.
            Assert.Equal(Vector2.zero, p.input.movementInput);
            t.dizzinessValue = 0.35f;
            p.refs.movement.CameraLook();
            // At 0.35 CameraLook shakes even a zero movement input.
            Assert.NotEqual(Vector2.zero, p.input.movementInput);
        }

        [Theory]
        [InlineData(0.7f, true)]
        [InlineData(0.71f, false)]
        public void NoJumpAboveSevenTenths(float dizziness, bool jumps)
        {
            Character p = Host.EnterLevel();
            Dizzy(p).dizzinessValue = dizziness;
            p.input.jumpWasPressed = true;
            EngineLoop.Step();
            // A jump is detected by the player leaving the ground after one frame; 0.7 still jumps
            // and 0.71 does not.
            Assert.Equal(jumps, !p.data.isGrounded);
        }

        [Fact]
        public void HudBarSizesFromTheObservedPlayersDizziness()
        {
            Character p = Host.EnterLevel();
            BarAffliction bar = DizzinessBarInjector.injectedBar;
            // 0.3 gives 400 * 0.3 = 120; 0.02 would give 8 yet is shown at 10; 0.005 gives 2 and
            // the bar is hidden.
            foreach (var (d, size, shown) in new[] { (0.3f, 120f, true), (0.02f, 10f, true), (0.005f, 2f, false) })
            {
                Dizzy(p).dizzinessValue = d;
                EngineLoop.Step();
                Assert.Equal((size, shown), ((float)System.Math.Round(bar.size, 3), bar.gameObject.activeSelf));
            }
        }

        [Fact]
        public void ChaosClearsBothThenRerollsThemIntoTheRoomLeftUnlessInvincibleAndPushesTheStatuses()
        {
            Character p = Host.EnterLevel();
            // The copy stands for the same player as held on another client, so the statuses
            // pushed to it can be compared.
            Character copy = Host.CopyOnOtherClient(p);
            FatigueTracker fatigue = p.GetComponent<FatigueTracker>();
            Dizzy(p).dizzinessValue = fatigue.fatigueValue = 0.5f;
            Random.InitState(3);

            p.refs.afflictions.AddAffliction(new Affliction_Chaos());

            // room is what is left of the status total once Chaos has acted.
            float d = Dizzy(p).dizzinessValue, room = 1f - p.refs.afflictions.currentStatuses.Sum();
            Assert.InRange(d, 0.011f, 0.35f * room);
            // Dizziness is rerolled between 0.011 and 0.35 of the room, and fatigue between 0.011
            // and half of the room still left after dizziness.
            Assert.InRange(fatigue.fatigueValue, 0.011f, 0.5f * (room - d));
            Assert.Equal(p.refs.afflictions.currentStatuses, copy.refs.afflictions.currentStatuses);
            Assert.Equal(400f * d, DizzinessBarInjector.injectedBar.size, 3);

            // An invincible player's chaos clears both and rolls nothing back in.
            p.data.isInvincible = true;
            p.refs.afflictions.AddAffliction(new Affliction_Chaos());
            // Both values must end at exactly zero.
            Assert.Equal((0f, 0f), (Dizzy(p).dizzinessValue, fatigue.fatigueValue));
        }
    }
}
