/* Stand-in for the game's screen-feel handler: it records each screen shake it is asked for. */
using System.Collections.Generic;
using UnityEngine;

public class GamefeelHandler : MonoBehaviour
{
    public struct Shake
    {
        public float amount;
        public float duration;
        public float scale;
    }

    public static GamefeelHandler instance;

    public readonly List<Shake> shakes = new List<Shake>();

    private void Awake()
    {
        instance = this;
    }

    public void AddPerlinShake(float amount, float duration, float scale)
    {
        shakes.Add(new Shake { amount = amount, duration = duration, scale = scale });
    }
}
