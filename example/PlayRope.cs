/* The rope anchor: a player on ground at y = 10 picks up the rope, looks for spots and casts one. */
using System;
using System.Reflection;
using UnityEngine;

public static partial class Play
{
    /// <summary>Looks at ground 1.9 and 2.05 ahead, casts at 1.9, then steps back half a metre.</summary>
    public static void Rope()
    {
        Character player = Enter();
        GameObject.Find("Ground").transform.position = new Vector3(0f, 5f, 0f);
        // The ground is moved to y = 5 and the player to y = 10.
        player.transform.position = new Vector3(0f, 10f, 0f);
        Transform cam = MainCamera.instance.transform;
        // The camera starts 1.6 above the player.
        cam.position = new Vector3(0f, 11.6f, 0f);
        Item item = GameScene.SpawnItem(GameScene.RopeID, player.transform.position);
        // One frame runs between spawning the rope and putting it in the player's hand.
        EngineLoop.Step();
        item.Hold(player);
        RopeTier rope = item.GetComponent<RopeTier>();
        // Reads a private instance field of this `RopeTier` by reflection.
        object Field(string name) => typeof(RopeTier).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rope);

        float seen = 0f;
        System.Collections.IEnumerator Watch()
        {
            // A coroutine that yields null resumes after `Update`, so `seen` catches the height
            // the patch gave the camera before its end-of-frame restore.
            while (true) { seen = cam.position.y; yield return null; }
        }
        player.StartCoroutine(Watch());
        string CameraInFrame() { EngineLoop.Step(); return $"{seen:F2} in the frame, {cam.position.y:F2} after"; }
        Console.WriteLine($"Camera y: {CameraInFrame()} on the first frame held; {CameraInFrame()} on the next; {CameraInFrame()} on the third; ranges {rope.maxAnchorDistance}/{rope.maxAnchorGhostDistance}");
        foreach (float ahead in new[] { 1.9f, 2.05f })
        {
            // The patch lifts the camera to surface + 1.37, so a drop of 1.37 over `ahead` aims at
            // the ground `ahead` metres out. From the point 0.17 above the ground, 1.9 gives about
            // 1.908 and 2.05 gives about 2.057, against a blue range of 2.0.
            cam.rotation = Quaternion.LookRotation(new Vector3(ahead, -1.37f, 0f));
            EngineLoop.Step();
            Console.WriteLine($"Looking at ground {ahead} ahead: spot {((RaycastHit?)Field("goodAnchorPlace"))?.point.ToString() ?? "none"}");
        }
        cam.rotation = Quaternion.LookRotation(new Vector3(1.9f, -1.37f, 0f));
        rope.casting = true;
        // At 60 frames a second, 0.05 s is about three frames.
        EngineLoop.Run(0.05f);
        Console.WriteLine($"Casting: anchor at {((Component)Field("ropeAnchor")).transform.position}, progress {item.overrideProgress:F2}");
        // The locked spot at x = 1.9 is now about 2.41 from the distance point, beyond 2.0, so the
        // patch cancels the cast and clears the anchor.
        player.transform.position = new Vector3(-0.5f, 10f, 0f);
        EngineLoop.Step();
        Console.WriteLine($"Stepped back: anchor {(Field("ropeAnchor") == null ? "gone" : "kept")}, progress {item.overrideProgress:F2}");
    }
}
