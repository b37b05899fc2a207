using Photon.Pun;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    public class FeedingHuddleTests
    {
        private static int Id(Character c) => c.photonView.ViewID;

        private static Character WithItem(Character c)
        {
            GameScene.SpawnItem(71, c.transform.position).Hold(c);
            return c;
        }

        [Fact]
        public void FedPlayerGetsTheMultipliedBonusAndTheGiverTheFlatOne()
        {
            Character player = Host.EnterLevel();
            Character friend = WithItem(Host.SpawnOther(new Vector3(1f, 0f, 0f)));

            GameUtils.instance.StartFeed(Id(friend), Id(player), 71, 0.5f);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.05f * 1.26f, player.data.extraStamina, 4);
            Assert.Equal(0f, friend.data.extraStamina);

            // Fed by this player, the friend is paid and healed on the friend's own client only.
            Character friendsOwn = Host.CopyOnOtherClient(friend);
            friend.GetComponent<DizzinessTracker>().dizzinessValue = friendsOwn.GetComponent<DizzinessTracker>().dizzinessValue = 0.4f;
            WithItem(player);
            GameUtils.instance.StartFeed(Id(player), Id(friend), 71, 0.5f);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.063f + 0.025f, player.data.extraStamina, 4);
            Assert.Equal(0.063f, friendsOwn.data.extraStamina, 4);
            Assert.Equal(0.15f, friendsOwn.GetComponent<DizzinessTracker>().dizzinessValue, 3);
            Assert.Equal((0f, 0.4f), (friend.data.extraStamina, friend.GetComponent<DizzinessTracker>().dizzinessValue));
            Assert.Empty(GameUtils.instance.feedData);
        }

        [Fact]
        public void FeedMultipliesOnlyTheNextPositiveBonusWithinASecondUntilEndFeed()
        {
            Character player = Host.EnterLevel();
            Character friend = Host.SpawnOther(new Vector3(1f, 0f, 0f));
            Character stranger = Host.SpawnOther(new Vector3(-1f, 0f, 0f));
            GameUtils utils = GameUtils.instance;

            // A zero bonus leaves the mark; the next positive one is multiplied, the one after is not.
            utils.StartFeed(Id(friend), Id(player), 71, 5f);
            EngineLoop.Run(0.5f);
            player.AddExtraStamina(0f);
            player.AddExtraStamina(0.1f);
            player.AddExtraStamina(0.1f);
            Assert.Equal(0.226f, player.data.extraStamina, 4);
            utils.EndFeed(Id(friend));

            // Another giver's EndFeed leaves the mark in place.
            utils.StartFeed(Id(friend), Id(player), 71, 5f);
            utils.EndFeed(Id(stranger));
            player.AddExtraStamina(0.1f);
            Assert.Equal(0.352f, player.data.extraStamina, 4);
            utils.EndFeed(Id(friend));

            // The giver's EndFeed (a cancelled feed) clears it.
            utils.StartFeed(Id(friend), Id(player), 71, 5f);
            utils.EndFeed(Id(friend));
            player.AddExtraStamina(0.1f);
            Assert.Equal(0.452f, player.data.extraStamina, 4);

            // A feed finishing more than 1 s after its start pays the flat bonus unmultiplied.
            WithItem(friend);
            utils.StartFeed(Id(friend), Id(player), 71, 1.5f);
            EngineLoop.Run(1.6f);
            Assert.Empty(utils.feedData);
            Assert.Equal(0.502f, player.data.extraStamina, 4);
        }

        private static Character Huddle(float isDay, int fps, params Vector3[] sources)
        {
            Character player = Host.EnterLevel();
            DayNightManager.instance.isDay = isDay;
            player.refs.afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Cold, 0.5f);
            foreach (Vector3 source in sources) Host.SpawnOther(source);
            EngineLoop.Run(0.75f, 1f / fps);
            return player;
        }

        [Fact]
        public void AtNightColdTakenAwayByAnotherPlayersHeatPaysBonusStamina()
        {
            Character player = Huddle(0f, 60, new Vector3(1f, 0f, 0f));

            Assert.Equal(0.425f, player.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold), 3);
            // 45 frames lower cold by 0.075; 44 frame-to-frame drops count, paying 0.0042 twice.
            Assert.Equal(2 * 0.0042f, player.data.extraStamina, 5);
        }

        // The player's centre is at (0, 1, 0); heat sources reach 3 m. The player's own heat is
        // always within reach of its centre.
        [Theory]
        [InlineData(0f, 1.5f, 60, 10)] // two sources: each pays for the whole drop on its own stack
        [InlineData(0f, 3f, 60, 2)]    // the second exactly at the radius: only the first pays
        [InlineData(1f, 1.5f, 60, 0)]  // by day nothing
        [InlineData(0f, 3f, 120, 0)]   // drops of 0.001 or less a frame count for nothing
        public void HuddlePaysPerSourceInReachAtNightOnly(float isDay, float second, int fps, int rewards)
        {
            Character player = Huddle(isDay, fps, new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, second));

            Assert.Equal(rewards * 0.0042f, player.data.extraStamina, 5);
        }

        [Fact]
        public void HeatSourcesQuietFor30sAreDroppedOnA3600thFrame()
        {
            Character player = Huddle(0f, 60);
            Character friend = Host.SpawnOther(new Vector3(1f, 0f, 0f));
            EngineLoop.Run(0.1f);
            var stacks = HuddleUpState.ColdReductionTracker[Id(player)];
            int source = friend.refs.heatEmission.GetInstanceID();
            Assert.True(stacks[source] > 0f);

            friend.gameObject.SetActive(false);
            StepTo3600thFrame();
            Assert.True(stacks.ContainsKey(source)); // quiet for under 30 s
            EngineLoop.Run(31f, 1f);
            Assert.True(stacks.ContainsKey(source)); // not a 3600th frame
            StepTo3600thFrame();
            Assert.False(stacks.ContainsKey(source));
        }

        private static void StepTo3600thFrame()
        {
            do EngineLoop.Step(0.001f); while (Time.frameCount % 3600 != 0);
        }
    }
}
