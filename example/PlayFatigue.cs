/* The fatigue plays: sprinting tires the player (HUD bar, statuses) and rest lets it recover; a speed
 * tonic holds fatigue at 0 and gives it back (a second one keeps what the first held), turning
 * skeleton clears it; playing dead speeds recovery. */
using System;
using System.Linq;
using UnityEngine;

public static partial class Play
{
    public static void Fatigue() => Tell(Enter(), ("sprinted until out of stamina", p => SprintFor(p, 11f)), ("rested 10 s", p => EngineLoop.Run(10f)),
        ("passed out 10 s", p => { p.data.passedOut = true; EngineLoop.Run(10f); }));

    public static void FatigueSpeedTonic() => Tell(Enter(), ("sprinted 5 s", p => SprintFor(p, 5f)),
        ("drank a speed tonic (10 s), sprinted 4 s", p => { GameScene.SpawnItem(GameScene.SpeedTonicID, Vector3.zero).Consume(p.photonView.ViewID); SprintFor(p, 4f); }),
        ("6.1 s later", p => EngineLoop.Run(6.1f)),
        ("drank a tonic, another 2 s later, 8.1 s on", p =>
        {
            GameScene.SpawnItem(GameScene.SpeedTonicID, Vector3.zero).Consume(p.photonView.ViewID);
            EngineLoop.Run(2f);
            GameScene.SpawnItem(GameScene.SpeedTonicID, Vector3.zero).Consume(p.photonView.ViewID);
            EngineLoop.Run(8.1f);
        }), ("turned skeleton", p => p.data.isSkeleton = true));

    public static void FatiguePlayDead() => Tell(Enter(), ("sprinted 5 s, rested 1 s", p => { SprintFor(p, 5f); EngineLoop.Run(1f); }),
        ("chose play dead on the emote wheel, 1 s on", p =>
        {
            EmoteWheel wheel = UnityEngine.Object.FindObjectOfType<EmoteWheel>();
            wheel.Hover(new EmoteWheelData { name = "Play Dead", anim = "A_Scout_Emote_PlayDead" });
            wheel.Choose();
            EngineLoop.Run(1f);
        }), ("4 s later", p => EngineLoop.Run(4f)));

    // Acts each step, then prints the recovery multiplier, the fatigue bar, the status sum and the player.
    private static void Tell(Character player, params (string what, Action<Character> act)[] steps)
    {
        BarAffliction bar = GUIManager.instance.bar.afflictions.First(b => b.name == "FatigueCustomBar");
        foreach ((string what, Action<Character> act) in steps)
        {
            act(player);
            Console.Write($"{what}: recovery x{Read(player, "FatigueTracker", "currentRecoveryMultiplier"):F3}, bar {bar.size:F1} drawn {((RectTransform)bar.transform).sizeDelta.x:F1} " +
                $"shown {bar.gameObject.activeSelf}, statusSum {player.refs.afflictions.statusSum:F4}; ");
            Report(player);
        }
    }

    private static void SprintFor(Character player, float seconds)
    {
        (player.input.movementInput, player.data.isSprinting) = (Vector2.up, true);
        EngineLoop.Run(seconds);
        (player.input.movementInput, player.data.isSprinting) = (Vector2.zero, false);
    }
}
