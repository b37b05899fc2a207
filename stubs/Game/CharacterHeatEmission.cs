/* Stand-in for the game's CharacterHeatEmission: a character's body warmth lowers the Cold status of
 * every other character whose centre is within radius. Only emitters of this client's characters
 * warm this client's characters. */
using UnityEngine;

public class CharacterHeatEmission : MonoBehaviour
{
    private const float ColdReductionPerSecond = 0.1f;

    public float radius = 3f;

    private Character character;

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    private void Update()
    {
        if (character == null || !Character.AllCharacters.Contains(character))
            return;
        foreach (Character other in Character.AllCharacters)
        {
            if (other == null || other == character)
                continue;
            if (Vector3.Distance(transform.position, other.Center) < radius)
                other.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Cold, ColdReductionPerSecond * Time.deltaTime);
        }
    }
}
