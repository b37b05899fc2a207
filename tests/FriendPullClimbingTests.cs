/*
 * Checks climbing between two players and alone: a helper reaching down pays both players bonus
 * stamina and stops the climber's drain, and a pal jump adds one upward push. A quick chain of
 * re-grabs costs more from the second, a forced re-grab is compensated by pitch with a cap, and
 * RefundCalculator gives a final refund on the drain over an expected amount. Grab, ReGrab and
 * ForcedReGrab send climb RPCs, which run at once here, and return the net stamina they cost, with
 * a negative value meaning a refund.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    public class FriendPullClimbingTests
    {
        // A climber on the wall at the origin (a second character owned here, so its own climbing
        // spends stamina here) and the local player `above` metres over it; they look at each other.
        private static (Character helper, Character climber) OnWall(float above)
        {
            Character climber = Host.EnterLevel();
            Character helper = GameScene.SpawnPlayer(new Vector3(0f, above, 0f));
            EngineLoop.Step();
            Grab(climber);
            climber.input.movementInput = Vector2.up;
            // Pitch 85 looks up and -85 looks down, so the climber faces the helper above.
            climber.data.lookValues = new Vector2(0f, 85f);
            helper.data.lookValues = new Vector2(0f, -85f);
            return (helper, climber);
        }

        // Grabs the wall; returns what the grab cost.
        private static float Grab(Character p)
        {
            float before = p.data.currentStamina + p.data.extraStamina;
            p.photonView.RPC("StartClimbRpc", RpcTarget.All, Vector3.zero, Vector3.back);
            // Extra stamina is counted too, so a grab paid from the bonus still shows as its full
            // cost.
            return before - p.data.currentStamina - p.data.extraStamina;
        }

        // Lets go (MOUSE1, or jump) and grabs again `after` seconds later; returns what the grab cost.
        private static float ReGrab(Character p, float after = 0.2f, bool jump = false)
        {
            // Letting go with primary use or with a jump both count as a release for the re-grab
            // chain.
            if (jump) p.input.jumpWasPressed = true; else p.input.usePrimaryWasReleased = true;
            EngineLoop.Run(after);
            return Grab(p);
        }

        // Knocked off the wall, grabs again at once looking `pitch` up; returns what stop and grab cost.
        private static float ForcedReGrab(Character p, float pitch)
        {
            float before = p.data.currentStamina;
            p.photonView.RPC("StopClimbingRpc", RpcTarget.All, 0f);
            p.data.lookValues = new Vector2(0f, pitch);
            // The stop is measured on current stamina alone and added to the grab cost, so a net
            // refund comes out negative.
            return before - p.data.currentStamina + Grab(p);
        }

        [Fact]
        public void HelperReachesAClimberFiveMetresBelowPaysBothAndTheDraggedClimberSpendsNothing()
        {
            var (helper, climber) = OnWall(5f);
            helper.refs.grabbing.isReaching = true;
            EngineLoop.Step();
            float held = climber.data.currentStamina;
            EngineLoop.Run(1f);
            Assert.Equal(0.015f, helper.data.extraStamina, 4);
            Assert.Equal(0.023f, climber.data.extraStamina, 4);
            // Over 1 s the helper earns 0.015, the climber 0.023, and the climber's own stamina
            // does not move.
            Assert.Equal(held, climber.data.currentStamina);

            helper.refs.grabbing.isReaching = false;
            EngineLoop.Run(0.6f);
            // The freeze on the climber's stamina outlasts the reach by at least 0.6 s.
            Assert.Equal(held, climber.data.currentStamina);
            EngineLoop.Run(0.2f);
            // By 0.8 s it has ended and the climber drains again.
            Assert.True(climber.data.currentStamina < held);
        }

        [Fact]
        public void NoHelpSevenMetresAwayNorForAClimberLookingAway()
        {
            var (helper, climber) = OnWall(7f);
            helper.refs.grabbing.isReaching = true;
            EngineLoop.Run(0.5f);
            // At 7 m the climber's stamina drains as if no one were helping.
            Assert.True(climber.data.currentStamina < 1f);

            helper.transform.position = new Vector3(0f, 5f, 0f);
            climber.data.lookValues = Vector2.zero; // faces the wall
            EngineLoop.Run(0.5f);
            // At 5 m, but with the climber facing the wall, no one earns a bonus.
            Assert.Equal(0f, helper.data.extraStamina + climber.data.extraStamina);
        }

        [Fact]
        public void AClimbingHelperPaysOncePerWindowAndNoBonusForAClimberUnderOneSeventyFiveBelow()
        {
            var (helper, climber) = OnWall(1.7f);
            Grab(helper);
            helper.refs.grabbing.isReaching = true;
            EngineLoop.Run(1.5f);
            // About 0.05 is charged per window: 0.05 to 0.054 after 1.5 s and 0.1 to 0.106 after 2
            // s.
            Assert.InRange(1f - helper.data.currentStamina, 0.05f, 0.054f);
            EngineLoop.Run(0.5f);
            Assert.InRange(1f - helper.data.currentStamina, 0.1f, 0.106f);
            // At 1.7 m, under 1.75, neither player earns a bonus.
            Assert.Equal(0f, helper.data.extraStamina + climber.data.extraStamina);
        }

        [Fact]
        public void HelpNeedsTheHelpersGazeAllowsUnderOneMetreAboveAndGrabsOnlyEmptyHandedOffRopeAndVine()
        {
            var (helper, climber) = OnWall(5f);
            helper.data.lookValues = Vector2.zero;
            EngineLoop.Step();
            Assert.False(CharacterGrabbing.TargetCanBeHelped(climber, helper));
            // With a point in place of the helper, up to 0.9 m below the centre counts and 1.1 m
            // does not.
            Assert.True(CharacterGrabbing.TargetCanBeHelped(climber, climber.Center + Vector3.down * 0.9f));
            Assert.False(CharacterGrabbing.TargetCanBeHelped(climber, climber.Center + Vector3.down * 1.1f));
            climber.refs.climbing.StopClimbingRpc(0f);
            // A climber who has let go cannot be helped, however close the point is.
            Assert.False(CharacterGrabbing.TargetCanBeHelped(climber, climber.Center + Vector3.down * 0.5f));

            CharacterGrabbing grabbing = helper.refs.grabbing;
            Grab(helper);
            Assert.True(grabbing.CanGrab());
            helper.data.currentItem = GameScene.SpawnItem(GameScene.RopeID, Vector3.zero);
            Assert.False(grabbing.CanGrab());
            helper.data.currentItem = null;
            helper.data.isRopeClimbing = true;
            Assert.False(grabbing.CanGrab());
            helper.data.isRopeClimbing = false;
            helper.data.isVineClimbing = true;
            // CanGrab needs empty hands and not being on a rope or a vine.
            Assert.False(grabbing.CanGrab());
        }

        private static float[] Rise(Character p, bool isPalJump)
        {
            float[] before = p.refs.ragdoll.partList.Select(b => b.Rig.linearVelocity.y).ToArray();
            p.photonView.RPC("JumpRpc", RpcTarget.All, isPalJump);
            // Returns the change in each part's vertical velocity, so the push is measured apart
            // from any earlier speed.
            return p.refs.ragdoll.partList.Select((b, i) => b.Rig.linearVelocity.y - before[i]).ToArray();
        }

        [Fact]
        public void APalJumpPushesEveryPartUpOnce()
        {
            Character player = Host.EnterLevel();
            // A pal jump adds 1230 * 0.02 = 24.6 on top of the normal 5, making 29.6.
            Assert.All(Rise(player, true), v => Assert.Equal(5f + 1230f * 0.02f, v, 3));
            // The next plain jump gets just 5, so the pal push is used once.
            Assert.All(Rise(player, false), v => Assert.Equal(5f, v, 3));
        }

        [Fact]
        public void APalJumpWhileDownPushesNothingAndUsesUpItsMark()
        {
            Character player = Host.EnterLevel();
            player.data.passedOut = true;
            EngineLoop.Step();
            // While passed out, a pal jump gets only the normal 5.
            Assert.All(Rise(player, true), v => Assert.Equal(5f, v, 3));
            player.data.passedOut = false;
            EngineLoop.Step();
            // After waking, the plain jump gets only 5, showing the pal mark was used up.
            Assert.All(Rise(player, false), v => Assert.Equal(5f, v, 3));
        }

        [Fact]
        public void ClimbingUsesTheNewLimitsAndQuickReleaseReGrabsCostMoreFromTheSecond()
        {
            Character player = Host.EnterLevel();
            CharacterClimbing climbing = player.refs.climbing;
            Assert.Equal((0.15f, 0.0025f), (climbing.maxStaminaUsage, climbing.minStaminaUsage));

            Assert.Equal(0f, Grab(player));
            float[] costs = { ReGrab(player), ReGrab(player, jump: true), ReGrab(player), ReGrab(player), ReGrab(player) };
            // The first re-grab is free; from the second, each costs 0.15 more by 0.075 until a
            // cap of 0.3, twice maxStaminaUsage.
            Assert.Equal(new[] { 0f, 0.15f, 0.225f, 0.3f, 0.3f }, costs.Select(c => (float)System.Math.Round(c, 3)));
        }

        [Fact]
        public void ALandingAVaultOrAPauseStartsTheChainAfresh()
        {
            Character player = Host.EnterLevel();
            player.data.lookValues = new Vector2(0f, 30f);
            Grab(player);
            ReGrab(player);
            Assert.Equal(0.15f, ReGrab(player), 3);

            player.data.isGrounded = true; // its feet find a ledge
            EngineLoop.Run(0.2f);
            // Landing on a ledge makes the next re-grab free again.
            Assert.Equal(0f, ReGrab(player));
            Assert.Equal((0f, 0.15f), (ReGrab(player), (float)System.Math.Round(ReGrab(player), 3)));

            player.photonView.RPC("StopClimbingRpc", RpcTarget.All, 0.5f); // vaults over the top
            EngineLoop.Run(0.2f);
            Assert.Equal(0f, Grab(player));
            // A stop with 0.5 counts as a vault, and the grab after it also starts the chain
            // afresh.
            Assert.Equal((0f, 0.15f), (ReGrab(player), (float)System.Math.Round(ReGrab(player), 3)));

            // A 1 s gap between release and grab starts the chain afresh too.
            Assert.Equal(0f, ReGrab(player, 1f)); // after a pause
            Assert.Equal((0f, 0.15f), (ReGrab(player), (float)System.Math.Round(ReGrab(player), 3)));
        }

        [Fact]
        public void AForcedReGrabIsCompensatedByPitchRefundedAtItsStopAndCappedPerTenSeconds()
        {
            Character player = Host.EnterLevel();
            Grab(player);
            player.input.movementInput = Vector2.up;
            EngineLoop.Run(3f);
            // After 3 s climbing, a forced re-grab looking 30° up returns 0.165 net.
            Assert.Equal(-0.165f, ForcedReGrab(player, 30f), 3);

            player.data.lookValues = new Vector2(0f, -85f); // climbs on, looking down
            EngineLoop.Run(3f);
            // Looking level after climbing looking down returns only 0.066.
            Assert.Equal(-0.066f, ForcedReGrab(player, 0f), 3);

            Assert.Equal(-0.165f, ForcedReGrab(player, 30f), 3);
            Assert.Equal(-0.165f, ForcedReGrab(player, 30f), 3);
            // After four compensated forced re-grabs in about 6 s, the fifth gets nothing.
            Assert.Equal(0f, ForcedReGrab(player, 30f));
        }

        [Fact]
        public void AForcedReGrabAfterAReGrabChainKeepsItsFinalRefund()
        {
            float FinalRefund(bool chain)
            {
                Character player = Host.EnterLevel();
                Grab(player);
                if (chain) Assert.Equal(0.15f, ReGrab(player) + ReGrab(player), 3);
                ForcedReGrab(player, -80f);
                player.input.movementInput = Vector2.up;
                EngineLoop.Run(2f);
                float before = player.data.currentStamina;
                player.photonView.RPC("StopClimbingRpc", RpcTarget.All, 0f); // knocked off again
                return player.data.currentStamina - before;
            }

            Assert.Equal(0.2584f, FinalRefund(false), 4);
            // A chain of two re-grabs, costing 0 and then 0.15, must not change the refund of a
            // later forced stop.
            Assert.Equal(0.2584f, FinalRefund(true), 4);
        }

        [Theory]
        [InlineData(1f, 0.3f, -5f, 0, 0.152f)]
        [InlineData(1f, 0.3f, 30f, 0, 0.05225f)]
        [InlineData(1f, 0.45f, 90f, 0, 0.095f)]
        [InlineData(1f, 0.3f, -40f, 0, 0.21185f)]
        [InlineData(1f, 0.3f, -85f, 0, 0.2717f)]
        [InlineData(1f, 0.155f, -5f, 0, 0f)]
        [InlineData(1f, 0.6f, -85f, 0, 0.35f)]
        [InlineData(1f, 0.7f, -5f, 1, 0.133f)]
        [InlineData(2f, 0.5f, -5f, 0, 0.209f)]
        public void TheFinalRefundIsNinetyFivePercentOfTheDrainOverTheExpectedRate(float ascent, float loss, float pitch, int difficulty, float refund)
        {
            Ascents.climbStaminaMultiplier = ascent;
            RunSettings.values[RunSettings.SETTINGTYPE.Difficulty] = difficulty;
            try
            {
                // At pitch -5 and ascent 1, a loss of 0.3 gives 0.152, which is 0.95 * 0.16; at
                // ascent 2, a loss of 0.5 gives 0.209, which is 0.95 * 0.22. So the expected
                // amount doubles from 0.14 to 0.28.
                Assert.Equal(refund, RefundCalculator.CalculateRefund(1f, loss, 1f, pitch), 4);
            }
            finally
            {
                Ascents.climbStaminaMultiplier = 1f;
                // Both statics are reset so later tests see the defaults even when the assertion
                // fails.
                RunSettings.values.Remove(RunSettings.SETTINGTYPE.Difficulty);
            }
        }
    }
}
