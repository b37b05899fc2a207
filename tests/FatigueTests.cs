/*
 * Checks the fatigue mechanic held by FatigueTracker: sprinting and jumping raise it, rest,
 * passing out and extra stamina lower it, and a fixed penalty is added when stamina runs out.
 * Sprint and Jump drive a fresh player from Host.EnterLevel through EngineLoop frames and report
 * what each frame added, so tests can compare gains across exertion, ascent settings and immune
 * states. Further tests cover the Speed Tonic hold and give-back, fatigue counting as a status,
 * the Play Dead recovery boost, and the orange HUD bar cloned from the crab affliction bar.
 */
using System.Collections.Generic;
using System.Linq;
using Peak.Afflictions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace coopPlus.Tests
{
    public class FatigueTests
    {
        private static FatigueTracker Tracker(Character p) => p.GetComponent<FatigueTracker>();
        private static float Fatigue(Character p) => Tracker(p).fatigueValue;

        // Sprints (a full bar lasts 10 s); returns the times of the frames that added a 0.025 penalty.
        private static List<float> Sprint(Character p, float seconds)
        {
            var penalties = new List<float>();
            p.input.movementInput = Vector2.up;
            p.data.isSprinting = true;
            // One frame per 1/60 s, so 10.5 s gives 630 frames; a gain over 0.02 in one frame can
            // only be the 0.025 penalty, far above the normal per-frame gain.
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++)
            {
                float before = Fatigue(p);
                EngineLoop.Step();
                if (Fatigue(p) - before > 0.02f) penalties.Add(Time.time);
            }
            // Sprint and input are both released so later frames count as rest.
            p.data.isSprinting = false;
            p.input.movementInput = Vector2.zero;
            return penalties;
        }

        // One jump; returns the fatigue that frame added.
        private static float Jump(Character p)
        {
            float before = Fatigue(p);
            p.input.jumpWasPressed = true;
            EngineLoop.Step();
            return Fatigue(p) - before;
        }

        [Fact]
        public void SprintingRaisesFatigueAndRestOrPassingOutLowersIt()
        {
            Character p = Host.EnterLevel();
            // 11 s outlasts the 10 s full bar, so stamina runs out during this sprint.
            Sprint(p, 11f);
            float tired = Fatigue(p);
            Assert.True(tired > 0.04f, $"fatigue {tired}");

            EngineLoop.Run(5f);
            float rested = Fatigue(p);
            Assert.True(rested < tired);

            p.data.passedOut = true;
            EngineLoop.Run(5f);
            // Passing out lowers fatigue by 0.0016 a second, so 5 s take off 0.008.
            Assert.Equal(rested - 5f * 0.0016f, Fatigue(p), 1e-4);
        }

        [Fact]
        public void TheSameJumpTiresMoreAfterHardExertion()
        {
            float fresh = Jump(Host.EnterLevel());
            Character p = Host.EnterLevel();
            // 8 s of sprinting does not empty the bar, so the jump afterwards runs on heavy
            // exertion and not on the empty-stamina penalty.
            Sprint(p, 8f);
            EngineLoop.Step();
            float exerted = Jump(p);
            Assert.True(fresh > 0f && exerted > 1.5f * fresh, $"fresh {fresh}, exerted {exerted}");
        }

        [Fact]
        public void EmptyStaminaAddsThePenaltyAtMostEveryTwoSeconds()
        {
            Character p = Host.EnterLevel();
            // 10.5 s empties stamina once, giving one penalty.
            List<float> penalties = Sprint(p, 10.5f);
            Assert.Single(penalties);
            for (int i = 0; i < 66; i++)
            {
                p.AddStamina(0.004f); // the game's regeneration: a trickle, spent again at once
                // 66 rounds of 0.1 s make 6.6 s with stamina kept near empty; at one penalty per 2
                // s that adds 3, for 4 in all.
                penalties.AddRange(Sprint(p, 0.1f));
            }
            Assert.Equal(4, penalties.Count);
            Assert.All(penalties.Zip(penalties.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 1.99f, 2.05f));
        }

        [Theory]
        [InlineData("skeleton")]
        [InlineData("spores")]
        [InlineData("blizzard")]
        [InlineData("passed out")]
        [InlineData("dead")]
        [InlineData("ghost")]
        public void ImmunePlayersGainNoFatigueNorPenalty(string state)
        {
            Character p = Host.EnterLevel();
            switch (state)
            {
                case "skeleton": p.data.isSkeleton = true; break;
                case "spores": p.refs.afflictions.AddAffliction(new Affliction_Spores()); break;
                case "blizzard": p.refs.afflictions.AddAffliction(new Affliction_Blizzard()); break;
                case "passed out": p.data.passedOut = true; break;
                case "dead": p.data.dead = true; break;
                case "ghost": p.IsGhost = true; break;
            }
            Sprint(p, 10.5f);
            // Stamina still drains to zero for every immune state; only fatigue and the penalty
            // must stay out.
            Assert.Equal(0f, p.data.currentStamina, 0.002f);
            Assert.Equal(0f, Fatigue(p));
        }

        [Fact]
        public void AscentDamageSettingTurnsTheGainOffOrStepsItX1X2X3()
        {
            // Settings in order: 0, 0.001, 0.5, 0.6, 1, 1.5, 2; each runs on a fresh level.
            float[] gains = new[] { 0f, 0.001f, 0.5f, 0.6f, 1f, 1.5f, 2f }.Select(setting =>
            {
                Character p = Host.EnterLevel();
                Ascents.etcDamageMultiplier = setting;
                return Jump(p);
            }).ToArray();

            Assert.Equal(0f, gains[0]);
            Assert.Equal(0f, gains[1]);
            float step = gains[4] - gains[2];
            Assert.True(step > 0f);
            // The gain comes in whole steps: 0.5 and 0.6 give one step, 1 and 1.5 give two, 2
            // gives three, and 0 or 0.001 give none.
            Assert.Equal(step, gains[2], 5e-5);
            Assert.Equal(gains[2], gains[3], 1e-6);
            Assert.Equal(gains[4], gains[5], 1e-6);
            Assert.Equal(step, gains[6] - gains[4], 1e-6);
        }

        [Fact]
        public void BonusStaminaLowersFatigueAndExertion()
        {
            Character p = Host.EnterLevel();
            Sprint(p, 9f);
            float fatigue = Fatigue(p), exertion = Tracker(p).CurrentExertionLevel;

            p.AddExtraStamina(0.05f);
            // Each unit of extra stamina takes off 0.182 fatigue, so 0.05 removes 0.0091.
            Assert.Equal(fatigue - 0.182f * 0.05f, Fatigue(p), 1e-6);
            Assert.True(Tracker(p).CurrentExertionLevel < exertion);

            p.AddExtraStamina(1f);
            // A full unit takes off more than there is, and fatigue stops at zero.
            Assert.Equal(0f, Fatigue(p));
        }

        [Fact]
        public void SpeedTonicHoldsFatigueAtZeroAndGivesItBack()
        {
            Character p = Host.EnterLevel();
            Sprint(p, 5f);
            float held = Fatigue(p);
            Assert.True(held > 0f);

            GameScene.SpawnItem(GameScene.SpeedTonicID, Vector3.zero).Consume(p.photonView.ViewID);
            // The tonic sets fatigue to zero at once and saves the old value.
            Assert.Equal(0f, Fatigue(p));
            Sprint(p, 4f);
            EngineLoop.Run(5.9f);
            // 4 s of sprint plus 5.9 s of rest is 9.9 s, and the held zero must survive even the
            // sprint.
            Assert.Equal(0f, Fatigue(p));

            EngineLoop.Run(0.2f);
            // By 10.1 s the saved value is back, and the sprint made during the hold added
            // nothing.
            Assert.Equal(held, Fatigue(p), 3e-4);

            // A second tonic while the first still runs keeps what the first saved.
            held = Fatigue(p);
            GameScene.SpawnItem(GameScene.SpeedTonicID, Vector3.zero).Consume(p.photonView.ViewID);
            EngineLoop.Run(2f);
            GameScene.SpawnItem(GameScene.SpeedTonicID, Vector3.zero).Consume(p.photonView.ViewID);
            EngineLoop.Run(8.1f);
            // The second tonic comes 2 s after the first; 8.1 s later, 10.1 s after the first, the
            // value the first saved is restored.
            Assert.Equal(held, Fatigue(p), 3e-4);
        }

        [Fact]
        public void FatigueCountsAsAStatusUntilTurningSkeleton()
        {
            Character p = Host.EnterLevel();
            Sprint(p, 9f);
            Assert.InRange(Fatigue(p), 0.01f, 0.05f);
            Assert.Equal(Fatigue(p), p.refs.afflictions.statusSum, 1e-6);
            // Between 0.01 and 0.05, fatigue adds to statusSum but does not count as a meaningful
            // temporary status.
            Assert.False(p.HasMeaningfulTempStatuses());

            Sprint(p, 1.5f);
            Assert.True(Fatigue(p) > 0.05f);
            Assert.Equal(Fatigue(p), p.refs.afflictions.statusSum, 1e-6);
            // Above 0.05 it does count.
            Assert.True(p.HasMeaningfulTempStatuses());

            p.data.isSkeleton = true;
            // Turning skeleton clears fatigue at once, with no frame stepped.
            Assert.Equal(0f, Fatigue(p));
            Assert.Equal(0f, p.refs.afflictions.statusSum);
            Assert.False(p.HasMeaningfulTempStatuses());
        }

        [Fact]
        public void PlayingDeadBoostsRecoveryForItsWindow()
        {
            Character p = Host.EnterLevel();
            Sprint(p, 5f);
            // Stamina is refilled so the frames that follow are pure rest.
            p.AddStamina(1f);
            p.refs.animations.PlayEmote("A_Scout_Emote_Wave");
            EngineLoop.Run(1f);
            float before = Fatigue(p);
            EngineLoop.Run(1f);
            float restDrop = before - Fatigue(p);
            // A wave emote leaves the recovery multiplier at 1.
            Assert.Equal(1f, Tracker(p).currentRecoveryMultiplier);

            EmoteWheel wheel = Object.FindObjectOfType<EmoteWheel>();
            wheel.Hover(new EmoteWheelData { name = "Play Dead", anim = "A_Scout_Emote_PlayDead" });
            wheel.Choose();
            before = Fatigue(p);
            EngineLoop.Run(1f);
            // Play Dead picked through the emote wheel raises the multiplier to 1.66 and makes the
            // drop per second 1.66 times the plain rest drop.
            Assert.Equal(1.66f, Tracker(p).currentRecoveryMultiplier, 1e-5);
            Assert.Equal(restDrop * 1.66f, before - Fatigue(p), 1e-6);

            EngineLoop.Run(3.1f);
            // After 4.1 s the window has closed and the multiplier is back to 1.
            Assert.Equal(1f, Tracker(p).currentRecoveryMultiplier);
        }

        [Fact]
        public void FatigueBarIsAnOrangeCrabCloneSizedAndDrawnFromFatigue()
        {
            Character p = Host.EnterLevel();
            StaminaBar hud = GUIManager.instance.bar;
            BarAffliction bar = hud.afflictions.Single(b => b.name == FatigueConsts.CUSTOM_BAR_NAME);
            // The bar is a clone of the Crab bar, keeps its affliction type, and is told apart
            // only by CUSTOM_BAR_NAME.
            Assert.Equal(CharacterAfflictions.STATUSTYPE.Crab, bar.afflictionType);
            Assert.Same(FatigueConsts.FatigueIconSprite, bar.icon.sprite);
            Assert.Equal(Color.white, bar.icon.color);
            Image[] others = bar.GetComponentsInChildren<Image>(true).Where(i => i != bar.icon).ToArray();
            Assert.NotEmpty(others);
            // Only the icon stays white; every other image in the clone takes FatigueColor.
            Assert.All(others, i => Assert.Equal(FatigueConsts.FatigueColor, i.color));
            Assert.False(bar.gameObject.activeSelf);

            Sprint(p, 5f);
            Assert.InRange(Fatigue(p), 0.001f, 0.01f);
            // Under 0.01 the bar stays hidden.
            Assert.False(bar.gameObject.activeSelf);

            Sprint(p, 2f);
            Assert.InRange(Fatigue(p), 0.01f, hud.minAfflictionWidth / 400f);
            Assert.True(bar.gameObject.activeSelf);
            // When 400 * fatigue would be narrower than minAfflictionWidth, the bar is shown at
            // that minimum width.
            Assert.Equal(hud.minAfflictionWidth, bar.size);

            Sprint(p, 4f);
            Assert.Equal(400f, hud.fullBar.sizeDelta.x);
            Assert.Equal(400f * Fatigue(p), bar.size, 0.05f);
            EngineLoop.Run(1f);
            // bar.size follows 400 * fatigue, and the transform width catches up with it within 1
            // s.
            Assert.Equal(bar.size, ((RectTransform)bar.transform).sizeDelta.x, 0.5f);
        }
    }
}
