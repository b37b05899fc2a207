/* Job 9: a worn-out player heals by each item's act: eaten, fed, a blast, a dart or a lit lantern. */
using System;
using UnityEngine;

public static partial class Play
{
    // Before each act the player is worn (fatigue 0.4, dizziness 0.4 or as given, exertion 3); prints what is left.
    public static void HealingItems()
    {
        // Player 2's character stands 5 m behind the local player, so the feed and the dart come
        // from them.
        Character player = Enter(), pal = Friend(new Vector3(0f, 0f, -5f));
        // Spawns the item at the character's position and puts it in their hand; it returns the
        // item so callers can reach its components.
        Item Held(ushort id, Character c) { Item item = GameScene.SpawnItem(id, c.transform.position); item.Hold(c); return item; }
        // Consumes the item held by `c`, passing `c`'s own view ID.
        void Eat(ushort id, Character c) => Held(id, c).Consume(c.photonView.ViewID);
        // Each act first resets the player to the same worn state, so each printed line shows only
        // that act's effect.
        void Act(string act, Action doIt, float dizziness = 0.4f)
        {
            // Exertion is the `_staminaUsedInWindow` field, set to 3 through the same reflection
            // writer as the two afflictions.
            Set(player, "FatigueTracker", "fatigueValue", 0.4f); Set(player, "DizzinessTracker", "dizzinessValue", dizziness); Set(player, "FatigueTracker", "_staminaUsedInWindow", 3f);
            doIt();
            // The act name is left-aligned in 46 characters so the numbers line up in a column.
            Console.WriteLine($"{act,-46} fatigue {Read(player, "FatigueTracker", "fatigueValue"):F3}, " +
                $"dizziness {Read(player, "DizzinessTracker", "dizzinessValue"):F3}, exertion {Read(player, "FatigueTracker", "_staminaUsedInWindow"):F3}");
        }
        Act("drinks the cure-all", () => Eat(24, player));
        Act("is fed the cure-all by Player 2", () => { Held(24, pal); GameUtils.instance.StartFeed(pal.photonView.ViewID, player.photonView.ViewID, 24, 0.5f); EngineLoop.Run(0.6f); });
        // The cure-all is placed 3 m along z and 1 m up, then made to explode at once.
        Act("is 3 m from a cure-all's blast", () => GameScene.SpawnItem(24, new Vector3(0f, 1f, 3f)).GetComponentInChildren<AOE>().Explode());
        Act("is hit by Player 2's dart", () => Eat(GameScene.BlowgunID, pal));
        Act("eats a napberry", () => Eat(110, player));
        // At 500 m along x, this blast shows the effect of distance.
        Act("is 500 m from a cursed skull's blast", () => GameScene.SpawnItem(25, new Vector3(500f, 1f, 0f)).GetComponent<ItemCooking>().CookingExplodeImpl());
        Act("uses a cursed skull", () => Eat(25, player));
        Act("is 2.4 m from a faerie lantern's blast", () => GameScene.SpawnItem(43, new Vector3(0f, 1f, 2.4f)).GetComponent<ItemCooking>().CookingExplodeImpl());
        // Dropping the lantern afterwards keeps it out of the player's hand for the acts that
        // follow.
        Act("holds a lit faerie lantern for 2 s", () => { Held(43, player).GetComponent<Lantern>().lit = true; EngineLoop.Run(2f); player.data.currentItem.Drop(); });
        // C# gives each foreach iteration its own `id`, so each lambda uses the value from its own
        // pass.
        foreach (ushort id in new ushort[] { 71, 101, 27 }) Act($"eats item {id}", () => Eat(id, player));
        // Dizziness starts at 1.0 for this act only.
        Act("dizzy 1.0, eats a medicinal root, climbs 30 s", () => { Eat(81, player); player.refs.climbing.StartClimbRpc(Vector3.zero, Vector3.back);
            // This runs 31 one-second steps, and `extraStamina` is refilled to 1 before each one.
            for (int s = 0; s < 31; s++) { player.data.extraStamina = 1f; EngineLoop.Run(1f); } }, dizziness: 1f);
    }

    /// <summary>
    /// Unlike `Read`, which takes the first component with the matching type name, this writes the
    /// field on every such component.
    /// </summary>
    private static void Set(Character character, string component, string field, float value)
    {
        foreach (MonoBehaviour c in character.GetComponents<MonoBehaviour>()) if (c.GetType().Name == component) c.GetType().GetField(field).SetValue(c, value);
    }
}
