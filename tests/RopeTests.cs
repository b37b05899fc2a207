using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    // The level's ground is moved to top at y = 10 and the player stands on it at the origin (hip
    // at 11); the player's eye, where the host puts the camera, is at 11.6.
    public class RopeTests
    {
        private static Character EnterOnGround(float groundTop = 10f, int layer = HelperFunctions.TerrainLayer)
        {
            Character player = Host.EnterLevel();
            GameObject ground = GameObject.Find("Ground");
            ground.transform.position = new Vector3(0f, groundTop - 5f, 0f);
            ground.layer = layer;
            player.transform.position = new Vector3(0f, 10f, 0f);
            MainCamera.instance.transform.position = new Vector3(0f, 11.6f, 0f);
            return player;
        }

        // The rope is spawned on the ground for a frame, then picked up.
        private static RopeTier PickUpRope(Character holder)
        {
            Item rope = GameScene.SpawnItem(GameScene.RopeID, holder.transform.position);
            EngineLoop.Step();
            rope.Hold(holder);
            return rope.GetComponent<RopeTier>();
        }

        // The player looks at the ground d ahead as a camera 1.37 above it sees it.
        private static void LookAt(float d) =>
            MainCamera.instance.transform.rotation = Quaternion.LookRotation(new Vector3(d, -1.37f, 0f));

        private static T Field<T>(RopeTier tier, string name) => Traverse.Create(tier).Field(name).GetValue<T>();

        private static void Steps(int n)
        {
            for (int i = 0; i < n; i++) EngineLoop.Step();
        }

        [Fact]
        public void RangeIsMeasuredFromTheGroundUnderTheHolder()
        {
            RopeTier tier = PickUpRope(EnterOnGround());

            // 1.9 ahead is 1.91 from (0, 10.17, 0) but 2.15 from the center.
            LookAt(1.9f);
            EngineLoop.Step();
            RaycastHit? spot = Field<RaycastHit?>(tier, "goodAnchorPlace");
            Assert.NotNull(spot);
            Assert.Equal(1.9f, spot.Value.point.x, 3);
            Assert.Equal(10f, spot.Value.point.y, 3);

            LookAt(2.05f);
            EngineLoop.Step();
            Assert.Null(Field<RaycastHit?>(tier, "goodAnchorPlace"));
        }

        [Theory]
        [InlineData(10f, HelperFunctions.TerrainLayer, 11.37f)] // terrain under the holder
        [InlineData(10f, HelperFunctions.DefaultLayer, 11.37f)] // other ground: the plain raycast
        [InlineData(6.9f, HelperFunctions.TerrainLayer, 11.47f)] // nothing within 3: 0.8 under the center
        public void CameraIsPinnedAboveTheGroundPointWithinEachFrame(float groundTop, int layer, float cameraY)
        {
            Character player = EnterOnGround(groundTop, layer);
            Transform camera = MainCamera.instance.transform;
            camera.position = new Vector3(0.3f, 11.6f, -0.2f);
            Vector3 seen = Vector3.zero;
            System.Collections.IEnumerator Watch()
            {
                while (true) { seen = camera.position; yield return null; }
            }
            player.StartCoroutine(Watch());
            PickUpRope(player);

            // Seen after the rope's Update, and back where it was once each frame is done.
            for (int frame = 0; frame < 3; frame++)
            {
                EngineLoop.Step();
                Assert.Equal(cameraY, seen.y, 4);
                Assert.Equal((0.3f, -0.2f), (seen.x, seen.z));
                Assert.Equal(new Vector3(0.3f, 11.6f, -0.2f), camera.position);
            }
        }

        [Fact]
        public void RangesAreSetEachFrameOnTheOwnersClientOnly()
        {
            EnterOnGround();
            Character remote = Host.SpawnOther(new Vector3(5f, 10f, 0f));
            Item remoteRope = PhotonNetwork.Instantiate("0_Items/Anchor Rope", new Vector3(5f, 10f, 0f), Quaternion.identity, Host.OtherPlayer, PhotonNetwork.LocalPlayer)
                .GetComponent<Item>();
            remoteRope.Hold(remote);
            RopeTier remoteTier = remoteRope.GetComponent<RopeTier>();

            // The other client's rope alone leaves its ranges and the camera as they were.
            Steps(2);
            Assert.Equal(11.6f, MainCamera.instance.transform.position.y, 4);

            RopeTier tier = PickUpRope(Character.localCharacter);
            EngineLoop.Step();
            Assert.Equal((2f, 2.5f), (tier.maxAnchorDistance, tier.maxAnchorGhostDistance));
            tier.maxAnchorDistance = 3f;
            tier.maxAnchorGhostDistance = 4f;
            EngineLoop.Step();
            Assert.Equal((2f, 2.5f), (tier.maxAnchorDistance, tier.maxAnchorGhostDistance));
            Assert.Equal((3f, 4f), (remoteTier.maxAnchorDistance, remoteTier.maxAnchorGhostDistance));
        }

        [Fact]
        public void CastLocksItsSpotUntilReleasedOrPutAway()
        {
            RopeTier tier = PickUpRope(EnterOnGround());
            Item rope = tier.GetComponent<Item>();
            LookAt(1.5f);
            EngineLoop.Step();
            tier.casting = true;
            Steps(3);
            LookAt(1f);
            Steps(3);
            Assert.Equal(1.5f, Field<RopeAnchor>(tier, "ropeAnchor").transform.position.x, 3);

            // Letting go ends the cast; the next one locks the new spot.
            tier.casting = false;
            EngineLoop.Step();
            tier.casting = true;
            Steps(4);
            Assert.Equal(1f, Field<RopeAnchor>(tier, "ropeAnchor").transform.position.x, 3);

            // Putting the rope away while casting ends the cast too.
            rope.Stow();
            EngineLoop.Step();
            rope.Hold(Character.localCharacter);
            LookAt(1.5f);
            Steps(4);
            Assert.Equal(1.5f, Field<RopeAnchor>(tier, "ropeAnchor").transform.position.x, 3);
        }

        [Fact]
        public void LockedSpotBeyondBlueRangeCancelsTheCast()
        {
            Character player = EnterOnGround();
            RopeTier tier = PickUpRope(player);
            Item rope = tier.GetComponent<Item>();
            LookAt(1.9f);
            EngineLoop.Step();
            tier.casting = true;
            Steps(3);
            RopeAnchor anchor = Field<RopeAnchor>(tier, "ropeAnchor");
            Assert.True(rope.overrideProgress > 0f);

            // The player steps back half a metre: the locked spot is now 2.4 away.
            player.transform.position = new Vector3(-0.5f, 10f, 0f);
            EngineLoop.Step();
            Assert.True(anchor == null);
            Assert.Null(Field<RopeAnchor>(tier, "ropeAnchor"));
            Assert.Equal((0f, false), (rope.overrideProgress, rope.overrideForceProgress));
            Assert.Null(Field<RaycastHit?>(tier, "goodAnchorPlace"));
        }
    }
}
