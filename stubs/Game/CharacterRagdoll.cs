/* Stand-in for the game's ragdoll: CharacterRagdoll lists a character's body parts (Hip first), each
 * part a Bodypart with its own Rigidbody, and finds the character a collider belongs to. */
using System.Collections.Generic;
using UnityEngine;

public enum BodypartType
{
    Head,
    Torso,
    Hip
}

public class CharacterRagdoll : MonoBehaviour
{
    public List<Bodypart> partList;

    public static bool TryGetCharacterFromCollider(Collider collider, out Character character)
    {
        character = collider.GetComponentInParent<Character>();
        return character != null;
    }
}

public class Bodypart : MonoBehaviour
{
    public BodypartType partType;
    public Rigidbody Rig;

    public void AddForce(Vector3 force, ForceMode mode)
    {
        Rig.AddForce(force, mode);
    }
}
