/* Stand-in for the game's afflictions (Peak.Afflictions): an affliction knows its type and the
 * character it is on; OnApplied runs when CharacterAfflictions adds it and OnRemoved when it goes
 * (after totalTime seconds, if totalTime > 0). ClearAllStatus clears the statuses; Chaos clears them
 * and rolls new ones. */
using System.Runtime.CompilerServices;

namespace Peak.Afflictions
{
    public abstract class Affliction
    {
        public enum AfflictionType
        {
            InfiniteStamina,
            FasterBoi,
            ClearAllStatus,
            Chaos,
            Invincibility,
            ScoutEffigy,
            Spores,
            Blizzard
        }

        public float totalTime;
        public float timeElapsed;

        public Character character { get; set; }

        public abstract AfflictionType GetAfflictionType();

        internal Affliction Copy() => (Affliction)MemberwiseClone();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnApplied()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnRemoved()
        {
        }
    }

    public class Affliction_InfiniteStamina : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.InfiniteStamina;
    }

    public class Affliction_FasterBoi : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.FasterBoi;

        // The boost starts on its own, without the base OnApplied.
        public override void OnApplied()
        {
        }
    }

    public class Affliction_ClearAllStatus : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.ClearAllStatus;

        public override void OnApplied()
        {
            character.refs.afflictions.ClearAllStatus();
        }
    }

    public class Affliction_Chaos : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Chaos;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnApplied()
        {
            CharacterAfflictions afflictions = character.refs.afflictions;
            afflictions.ClearAllStatus();
            afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Hunger, UnityEngine.Random.Range(0f, 0.2f));
            afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Injury, UnityEngine.Random.Range(0f, 0.2f));
        }
    }

    public class Affliction_Invincibility : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Invincibility;
    }

    public class Affliction_ScoutEffigy : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.ScoutEffigy;
    }

    public class Affliction_Spores : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Spores;
    }

    public class Affliction_Blizzard : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Blizzard;
    }
}
