/*
 * Job 9, healing items, each from a player's act: eating (Item.Consume by the eater), being fed
 * (GameUtils' feed ending in GetFedItemRPC), the cure-all's blast (its AOE exploding), a dart hit
 * (the blowgun's action), the cursed skull and faerie lantern over-cooking (CookingExplodeImpl)
 * and a lit lantern held a while. Another player is this client's copy of them.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Shorthands for the character's FatigueTracker and DizzinessTracker components.
        /// </summary>
        private static FatigueTracker F(Character c) => c.GetComponent<FatigueTracker>();
        private static DizzinessTracker D(Character c) => c.GetComponent<DizzinessTracker>();

        // Kept below a full bar together, so the stamina left is not zero.
        private static void Wear(Character c, float fatigue = 0.4f, float dizziness = 0.4f, float exertion = 3f)
        {
            // The defaults of 0.4, 0.4 and 3 are the values later assertions expect when an act
            // leaves a character untouched.
            F(c).fatigueValue = fatigue;
            D(c).dizzinessValue = dizziness;
            F(c)._staminaUsedInWindow = exertion;
        }

        /// <summary>
        /// Rounding to three places lets tuple equality accept float drift left by frame-by-frame
        /// changes.
        /// </summary>
        private static (float, float, float) Rounded(Character c) =>
            (Round(F(c).fatigueValue), Round(D(c).dizzinessValue), Round(F(c)._staminaUsedInWindow));

        private static float Round(float v) => (float)System.Math.Round(v, 3);

        /// <summary>
        /// The item is spawned at the holder's position and then put in their hand, which using or
        /// eating it requires.
        /// </summary>
        private static Item InHand(ushort id, Character holder)
        {
            Item item = GameScene.SpawnItem(id, holder.transform.position);
            item.Hold(holder);
            return item;
        }

        private static void Eat(ushort id, Character eater) => InHand(id, eater).Consume(eater.photonView.ViewID);

        [Fact]
        public void DrinkingTheCureAllLowersFatigueExertionAndDizziness()
        {
            Character player = Host.EnterLevel();
            Wear(player);

            Eat(24, player);

            // From Wear's 0.4, 3 and 0.4, these are drops of 0.15 in fatigue, 1.2 in exertion and
            // 0.2 in dizziness.
            Assert.Equal(0.25f, F(player).fatigueValue, 3);
            Assert.Equal(1.8f, F(player)._staminaUsedInWindow, 3);
            Assert.Equal(0.20f, D(player).dizzinessValue, 3);
        }

        [Fact]
        public void AnotherPlayerEatingOnThisClientLeavesTheirCopyAlone()
        {
            Host.EnterLevel();
            Character pal = Host.SpawnOther(new Vector3(3f, 0f, 0f));
            // Wear is applied again each pass, so each item is checked from the same starting
            // values on a copy this client does not own.
            foreach (ushort id in new ushort[] { 24, 110, 71 })
            {
                Wear(pal);
                Eat(id, pal);
                Assert.Equal((0.4f, 0.4f, 3f), (F(pal).fatigueValue, D(pal).dizzinessValue, F(pal)._staminaUsedInWindow));
            }
        }

        [Fact]
        public void CureAllBlastOnTheMasterAsksEveryoneInRangeByFalloffCarriedPlayerIncluded()
        {
            Character player = Host.EnterLevel();
            Character carrier = Host.SpawnOther(new Vector3(5f, 0f, 0f));
            Wear(player);

            // Range 6, factorPow 1: 3 m from the player's center gives 0.10 x 0.5.
            GameScene.SpawnItem(24, new Vector3(0f, 1f, 3f)).GetComponentInChildren<AOE>().Explode();
            // 0.4 less 0.05 gives 0.35.
            Assert.Equal(0.35f, F(player).fatigueValue, 3);

            // Carried by a player at the blast, its own colliders off (only the carrier is touched), 4 m off: 0.10 / 3.
            carrier.data.carriedPlayer = player;
            // With the carried player's colliders off, the blast can only reach them through the
            // carrier, whose center is 4 m from the blast: 1 - 4/6 leaves a third of 0.10.
            foreach (Collider c in player.GetComponentsInChildren<Collider>()) c.enabled = false;
            GameScene.SpawnItem(24, new Vector3(4f, 1f, 0f)).GetComponentInChildren<AOE>().Explode();
            Assert.Equal(0.35f - 0.1f / 3f, F(player).fatigueValue, 3);
        }

        [Fact]
        public void CureAllBlastSkipsThePassedOutTheHiddenAndAnyNonMaster()
        {
            Character player = Host.EnterLevel();
            Wear(player);
            // Each blast uses a fresh cure-all 3 m in front of the player at height 1; only line
            // of sight can be switched on.
            void Blast(bool lineOfSight = false)
            {
                AOE aoe = GameScene.SpawnItem(24, new Vector3(0f, 1f, 3f)).GetComponentInChildren<AOE>();
                aoe.requireLineOfSigh = lineOfSight;
                aoe.Explode();
            }

            // The first blast happens while another player is master, and the test expects it to
            // change nothing.
            PhotonNetwork.MasterClient = Host.OtherPlayer;
            Blast();
            PhotonNetwork.MasterClient = PhotonNetwork.LocalPlayer;

            // A terrain-layer slab halfway between blast and player blocks the line of sight that
            // this blast requires.
            GameObject wall = new GameObject("Rock") { layer = HelperFunctions.TerrainLayer };
            wall.transform.position = new Vector3(0f, 1f, 1.5f);
            wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.5f);
            Blast(lineOfSight: true);

            player.data.fullyPassedOut = true;
            Blast();
            // All three blasts leave Wear's 0.4, one for each skipped case.
            Assert.Equal(0.4f, F(player).fatigueValue, 3);
        }

        [Fact]
        public void DartHitClearsTheHitLocalPlayerOnly()
        {
            Character player = Host.EnterLevel();
            Character shooter = Host.SpawnOther(new Vector3(0f, 0f, -5f));
            Wear(player);
            Wear(shooter);

            // The shooter stands 5 m behind the player on z, and the expected result is that the
            // player is hit and cleared.
            Eat(GameScene.BlowgunID, shooter);
            Assert.Equal((0f, 0f, 0f), (F(player).fatigueValue, D(player).dizzinessValue, F(player)._staminaUsedInWindow));

            // Turned around to shoot back, the player hits only the shooter's copy, which this
            // client does not clear.
            player.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Eat(GameScene.BlowgunID, player);
            Assert.Equal((0.4f, 0.4f, 3f), (F(shooter).fatigueValue, D(shooter).dizzinessValue, F(shooter)._staminaUsedInWindow));
        }

        [Fact]
        public void NapberryClearsAllThree()
        {
            Character player = Host.EnterLevel();
            Wear(player);
            Eat(110, player);
            Assert.Equal((0f, 0f, 0f), (F(player).fatigueValue, D(player).dizzinessValue, F(player)._staminaUsedInWindow));
        }

        [Fact]
        public void CursedSkullBlastClearsEveryoneWithin900AndItsClearAllTheLocalPlayer()
        {
            Character player = Host.EnterLevel();
            Character near = Host.SpawnOther(new Vector3(800f, 0f, 0f)), far = Host.SpawnOther(new Vector3(-950f, 0f, 0f));
            Wear(player); Wear(near); Wear(far);

            GameScene.SpawnItem(25, new Vector3(0f, 1f, 0f)).GetComponent<ItemCooking>().CookingExplodeImpl();
            // The local player loses exertion as well; for the other copies only fatigue and
            // dizziness are checked.
            Assert.Equal((0f, 0f, 0f), (F(player).fatigueValue, D(player).dizzinessValue, F(player)._staminaUsedInWindow));
            Assert.Equal((0f, 0f), (F(near).fatigueValue, D(near).dizzinessValue));
            // The player at 950 m is outside the 900 m radius and keeps Wear's values.
            Assert.Equal((0.4f, 0.4f), (F(far).fatigueValue, D(far).dizzinessValue));

            Wear(player);
            Eat(25, player);
            Assert.Equal((0f, 0f), (F(player).fatigueValue, D(player).dizzinessValue));
        }

        [Fact]
        public void FaerieLanternBlastLowersBothByFalloffWithin4Point8()
        {
            Character player = Host.EnterLevel();
            Character near = Host.SpawnOther(new Vector3(4f, 0f, 0f)), far = Host.SpawnOther(new Vector3(-5f, 0f, 0f));
            Wear(player); Wear(near); Wear(far);

            GameScene.SpawnItem(43, new Vector3(0f, 1f, 2.4f)).GetComponent<ItemCooking>().CookingExplodeImpl();

            // The blast is 2.4 m from the player, half the 4.8 m range, so 0.25 at a factor of 0.5
            // takes 0.125 off each: 0.4 becomes 0.275.
            Assert.Equal((0.275f, 0.275f), (F(player).fatigueValue, D(player).dizzinessValue));
            float nearDistance = Vector3.Distance(new Vector3(0f, 1f, 2.4f), near.Center);
            Assert.Equal(0.4f - 0.25f * (1f - nearDistance / 4.8f), F(near).fatigueValue, 4);
            Assert.Equal(F(near).fatigueValue, D(near).dizzinessValue, 4);
            // The copy at -5 m is farther than 4.8 m from the blast and is untouched.
            Assert.Equal((0.4f, 0.4f), (F(far).fatigueValue, D(far).dizzinessValue));
        }

        [Fact]
        public void LitFaerieLanternEasesEveryoneWithin7Point2AndTheLocalPlayersExertion()
        {
            Character player = Host.EnterLevel();
            Character near = Host.SpawnOther(new Vector3(7f, 0f, 0f)), far = Host.SpawnOther(new Vector3(8f, 0f, 0f));
            // Above 0.1 the plug-in holds and wobbles the player's input, and the player would wander off.
            Wear(player, dizziness: 0.1f, exertion: 5f); Wear(near); Wear(far);
            Lantern lantern = InHand(43, player).GetComponent<Lantern>();
            lantern.lit = true;

            // After two seconds lit, fatigue falls 0.05 for the player and the near copy, and
            // dizziness falls 0.05 from 0.1 for the player.
            EngineLoop.Run(2f);

            Assert.Equal(0.35f, F(player).fatigueValue, 2);
            Assert.Equal(0.05f, D(player).dizzinessValue, 3);
            Assert.InRange(F(player)._staminaUsedInWindow, 3.85f, 4.0f);
            // The near copy's exertion stays at 3, since only the local player's exertion is
            // eased.
            Assert.Equal((0.35f, 0.35f, 3f), Rounded(near));
            Assert.Equal((0.4f, 0.4f), (F(far).fatigueValue, D(far).dizzinessValue));

            lantern.lit = false;
            EngineLoop.Run(1f);
            // After the lantern is put out, a further second changes nothing.
            Assert.Equal((0.35f, 0.35f, 3f), Rounded(near));
        }

        [Fact]
        public void DizzinessRemediesLowerItAtOnceButNotForALivingSkeleton()
        {
            Character player = Host.EnterLevel();
            // From a full bar, items 71 and 27 each take 0.25 off and item 101 takes 0.35.
            foreach (var (id, left) in new (ushort, float)[] { (71, 0.75f), (101, 0.65f), (27, 0.75f) })
            {
                D(player).dizzinessValue = 1f;
                Eat(id, player);
                Assert.Equal(left, D(player).dizzinessValue, 3);
            }

            player.data.isSkeleton = true;
            D(player).dizzinessValue = 0.5f;
            Eat(71, player);
            Assert.Equal(0.5f, D(player).dizzinessValue, 3);
            // While the skeleton is also fully passed out, the same item takes 0.25 off again,
            // from 0.5 to 0.25.
            player.data.fullyPassedOut = true;
            Eat(71, player);
            Assert.Equal(0.25f, D(player).dizzinessValue, 3);
        }

        [Fact]
        public void MedicinalRootLowersDizziness0Point75Over30Seconds()
        {
            Character player = Host.EnterLevel();
            // The player is put on a wall so that isClimbing stays true for the whole test.
            player.refs.climbing.StartClimbRpc(Vector3.zero, Vector3.back);
            D(player).dizzinessValue = 1f;

            Eat(81, player);
            // Climbing all along, the bonus bar topped up each second: no rest lowers it too.
            for (int second = 1; second <= 31; second++)
            {
                player.data.extraStamina = 1f;
                EngineLoop.Run(1f);
                // Halfway through, 15 of 30 seconds, 0.75 × 0.5 = 0.375 has been taken off,
                // leaving 0.625.
                if (second == 15) Assert.Equal(0.625f, D(player).dizzinessValue, 2);
            }
            Assert.True(player.data.isClimbing);
            // After 31 seconds only the full 0.75 has been taken off, so the drop does not
            // continue past 30 seconds.
            Assert.Equal(0.25f, D(player).dizzinessValue, 2);
        }

        [Fact]
        public void ItemsFedByAnotherPlayerActOnce()
        {
            Character player = Host.EnterLevel();
            Character pal = Host.SpawnOther(new Vector3(1f, 0f, 0f));
            Wear(player);

            InHand(24, pal);
            // The feed goes from the other player to the local player for item 24 over 0.5 s, and
            // the run lasts 0.6 s so it ends.
            GameUtils.instance.StartFeed(pal.photonView.ViewID, player.photonView.ViewID, 24, 0.5f);
            EngineLoop.Run(0.6f);
            // Once: 0.15 and 1.2 off, less what the feed's own bonus and the frames took meanwhile.
            Assert.InRange(F(player).fatigueValue, 0.2f, 0.25f);
            Assert.InRange(F(player)._staminaUsedInWindow, 1.5f, 1.8f);
            // A second application would have taken dizziness to 0, so an exact 0.20 shows the
            // item acted only once.
            Assert.Equal(0.20f, D(player).dizzinessValue, 3);
        }
    }
}
