/* Stand-in for the game's area effect: a blast that changes one status of every character in
   range, scaled down with distance, and can add an affliction. */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Peak.Afflictions;
using UnityEngine;

public class AOE : MonoBehaviour
{
    public bool auto;
    public float range = 5f;
    public float factorPow = 1f;
    public float minFactor;
    public bool requireLineOfSigh;
    public HelperFunctions.LayerType mask = HelperFunctions.LayerType.AllPhysical;
    public float statusAmount;
    public CharacterAfflictions.STATUSTYPE statusType;
    public bool hasAffliction;
    public Affliction affliction;
    private bool hasExploded;

    private void Start()
    {
        if (auto) Explode();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Explode()
    {
        if (hasExploded) return;
        hasExploded = true;

        List<Character> characters = new List<Character>();
        foreach (Collider collider in Physics.OverlapSphere(transform.position, range, HelperFunctions.GetMask(mask)))
        {
            if (CharacterRagdoll.TryGetCharacterFromCollider(collider, out Character c) && !characters.Contains(c)) characters.Add(c);
        }

        foreach (Character target in characters)
        {
            // Each client applies the blast to the characters it controls.
            if (!target.IsLocal) continue;
            float distance = Vector3.Distance(transform.position, target.Center);
            if (distance > range) continue;
            float factor = Mathf.Pow(1f - distance / range, factorPow);
            if (factor < minFactor) continue;
            if (requireLineOfSigh && (bool)HelperFunctions.LineCheck(transform.position, target.Center, HelperFunctions.LayerType.TerrainMap).transform) continue;

            float amount = statusAmount * factor;
            if (amount > 0f) target.refs.afflictions.AddStatus(statusType, amount);
            else if (amount < 0f) target.refs.afflictions.SubtractStatus(statusType, -amount);
            if (hasAffliction && affliction != null) target.refs.afflictions.AddAffliction(ItemActionBase.CopyOf(affliction));
        }
    }
}
