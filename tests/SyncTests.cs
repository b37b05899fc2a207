/*
 * Tests how the owner's fatigue and dizziness reach its copy on another client through RPCs.
 * EnterWithCopy builds a level with a copy and sets the room flag. Act drives the owner frame by
 * frame and records when the copy's values change. The tests check that values arrive, are
 * rate-limited and thresholded, are not sent outside a room, and are clamped on receipt, and that
 * RPC_ReduceFatigue affects only the living owner.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace coopPlus.Tests
{
    public class SyncTests
    {
        /// <summary>A fresh level and, on Player 2's client, its copy of the local player's character.</summary>
        private static (Character owner, Character copy) EnterWithCopy(bool inRoom)
        {
            Character owner = Host.EnterLevel();
            Character copy = Host.CopyOnOtherClient(owner);
            PhotonNetwork.InRoom = inRoom;
            return (owner, copy);
        }

        private static float Fatigue(Character c) => c.GetComponent<FatigueTracker>().fatigueValue;
        private static float Dizziness(Character c) => c.GetComponent<DizzinessTracker>().dizzinessValue;

        /// <summary>The owner sprints (or rests) for the seconds, sliding at `slide` m/s if above 0; returns
        /// the frames at which the copy's fatigue and dizziness changed, with their new values.</summary>
        private static (List<(float t, float v)> fatigue, List<(float t, float v)> dizziness) Act(
            Character owner, Character copy, float seconds, bool sprint, float slide = 0f)
        {
            // Item1 gathers fatigue changes and Item2 dizziness changes, each as the Time.time
            // after the step and the copy's new value.
            var changes = (new List<(float, float)>(), new List<(float, float)>());
            owner.input.movementInput = sprint || slide > 0f ? Vector2.up : Vector2.zero;
            owner.data.isSprinting = sprint;
            // Seconds become steps at 60 per second, so 11 s runs 660 steps.
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++)
            {
                // Velocity is reapplied to every ragdoll part each frame so the owner keeps
                // sliding at that speed for the whole run.
                if (slide > 0f)
                    foreach (Bodypart part in owner.refs.ragdoll.partList)
                        part.Rig.linearVelocity = Vector3.forward * slide;
                // Sampling before the step and comparing after it marks the exact frame in which a
                // sync reached the copy.
                float f = Fatigue(copy), d = Dizziness(copy);
                EngineLoop.Step();
                if (Fatigue(copy) != f) changes.Item1.Add((Time.time, Fatigue(copy)));
                if (Dizziness(copy) != d) changes.Item2.Add((Time.time, Dizziness(copy)));
            }
            return changes;
        }

        [Fact]
        public void OwnersFatigueAndDizzinessReachTheCopyOnAnotherClient()
        {
            var (owner, copy) = EnterWithCopy(inRoom: true);

            // 11 s runs just past the 10 s fatigue interval checked in the next test.
            Act(owner, copy, 11f, sprint: true, slide: 14f);

            Assert.True(Fatigue(copy) > 0.025f, $"copy's fatigue {Fatigue(copy)}");
            Assert.True(Dizziness(copy) > 0.025f, $"copy's dizziness {Dizziness(copy)}");
        }

        [Fact]
        public void FatigueGoesAtMostEvery10sAndDizzinessEverySecondOnlyOnceMovedBy0025()
        {
            var (owner, copy) = EnterWithCopy(inRoom: true);

            var slide = Act(owner, copy, 10f, sprint: true, slide: 14f);
            owner.AddStamina(1f);
            var sprint = Act(owner, copy, 10f, sprint: true);
            var rest = Act(owner, copy, 15f, sprint: false);
            var fatigue = slide.fatigue.Concat(sprint.fatigue).Concat(rest.fatigue).ToList();
            var dizziness = slide.dizziness.Concat(sprint.dizziness).Concat(rest.dizziness).ToList();

            Assert.True(fatigue.Count >= 2, $"{fatigue.Count} fatigue syncs");
            Assert.True(dizziness.Count >= 8, $"{dizziness.Count} dizziness syncs");
            // Each pair of consecutive received changes must be at least the interval apart, with
            // 1 ms of float tolerance, and must differ by at least 0.025; for example, a dizziness
            // sync at 3.0 s with 0.10 allows no further one before 4.0 s or at 0.11.
            foreach (var (changes, interval) in new[] { (fatigue, 10f), (dizziness, 1f) })
                for (int i = 1; i < changes.Count; i++)
                {
                    Assert.True(changes[i].t - changes[i - 1].t >= interval - 0.001f, $"syncs {changes[i - 1]} then {changes[i]}");
                    Assert.True(Mathf.Abs(changes[i].v - changes[i - 1].v) >= 0.025f, $"syncs {changes[i - 1]} then {changes[i]}");
                }
            // Resting, fatigue moves less than 0.025 in over 10 s: the copy keeps the last value sent.
            Assert.True(Time.time - fatigue[^1].t > 10f, $"last fatigue sync at {fatigue[^1].t}, now {Time.time}");
            // Owner and copy differ, but by less than 0.025, so the unsent drift stays under the
            // threshold.
            Assert.NotEqual(Fatigue(owner), Fatigue(copy));
            Assert.True(Mathf.Abs(Fatigue(owner) - Fatigue(copy)) < 0.025f);
        }

        [Fact]
        public void OutOfARoomNothingIsSent()
        {
            var (owner, copy) = EnterWithCopy(inRoom: false);

            Act(owner, copy, 11f, sprint: true, slide: 14f);

            Assert.True(Fatigue(owner) > 0.025f && Dizziness(owner) > 0.025f);
            Assert.Equal(0f, Fatigue(copy));
            Assert.Equal(0f, Dizziness(copy));
        }

        [Theory]
        [InlineData(1.5f, 1f)]
        [InlineData(-0.5f, 0f)]
        [InlineData(0.4f, 0.4f)]
        public void ASyncIsClampedOnTheCopyAndIgnoredByTheOwner(float sent, float kept)
        {
            var (owner, copy) = EnterWithCopy(inRoom: true);

            // RpcTarget.All runs the sync on both characters: the copy clamps to [0, 1] (1.5 gives
            // 1, −0.5 gives 0, 0.4 is kept) while the owner keeps its own 0.
            owner.photonView.RPC("Fatigue_RPC_Sync", RpcTarget.All, sent);
            owner.photonView.RPC("Dizziness_RPC_Sync", RpcTarget.All, sent);

            Assert.Equal(kept, Fatigue(copy));
            Assert.Equal(kept, Dizziness(copy));
            Assert.Equal(0f, Fatigue(owner));
            Assert.Equal(0f, Dizziness(owner));
        }

        [Fact]
        public void ReduceFatigueLowersOnlyTheLivingOwnersFatigueByAPositiveAmountFlooredAt0()
        {
            var (owner, copy) = EnterWithCopy(inRoom: false);
            Act(owner, copy, 10f, sprint: true);
            // RpcTarget.Others sets only the copy to 0.5, so the owner and the copy can be told
            // apart below.
            owner.photonView.RPC("Fatigue_RPC_Sync", RpcTarget.Others, 0.5f);
            float before = Fatigue(owner);
            Assert.True(before > 0.04f, $"fatigue {before}");

            // Player 2 asks every copy; only the owner's applies it.
            copy.photonView.RPC("RPC_ReduceFatigue", RpcTarget.All, 0.02f);
            Assert.Equal(before - 0.02f, Fatigue(owner), 5);
            Assert.Equal(0.5f, Fatigue(copy));

            before = Fatigue(owner);
            // A negative amount and a request while dead both leave the owner's fatigue unchanged;
            // both are checked together below.
            copy.photonView.RPC("RPC_ReduceFatigue", copy.photonView.Owner, -0.1f);
            owner.data.dead = true;
            copy.photonView.RPC("RPC_ReduceFatigue", copy.photonView.Owner, 0.02f);
            Assert.Equal(before, Fatigue(owner));

            owner.data.dead = false;
            // An amount of 1 is more than the current fatigue, so the result is floored at 0.
            copy.photonView.RPC("RPC_ReduceFatigue", copy.photonView.Owner, 1f);
            Assert.Equal(0f, Fatigue(owner));
        }
    }
}
