/*
 * Converts traits between their serializable form, a TraitsDedicated holding a TraitsType and a
 * value, and ITrait objects. Generate builds a trait from the type tag, and GenerateDedicated
 * reverses it by testing the trait's runtime type. TraitsManager uses Generate when adding and
 * loading traits, and GenerateDedicated, through ToDedicated, when turning traits back into
 * saveable data. The two mappings do not cover the same set of types, so a trait can be lost on a
 * round trip.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public class TraitsFactory
    {
        /// <summary>
        /// Returns null for types with no class here, so callers that store the result can end up
        /// holding null entries.
        /// </summary>
        public static ITrait Generate(TraitsDedicated trait)
        {
            switch (trait.traitsType)
            {
                case TraitsType.Athletic:
                    return new Athletic();
                case TraitsType.BadEyesight:
                    return new BadEyesight();
                case TraitsType.Bloodlust:
                    return new Bloodlust();
                case TraitsType.Brave:
                    return new Brave();
                case TraitsType.Coward:
                    return new Coward();
                case TraitsType.Evasive:
                    return new Evasive();
                case TraitsType.Fast:
                    // Fast and Slow are the only cases built from the stored value; every other
                    // case ignores trait.value.
                    return new Fast(trait.value);
                case TraitsType.Fragile:
                    // Fragile, Robust and Vengeful map to null, as does any value without a case.
                    return null;
                case TraitsType.GoodEyesight:
                    return new GoodEyesight();
                case TraitsType.HitAndRun:
                    return new HitAndRun();
                case TraitsType.Immobile:
                    return new Immobile();
                case TraitsType.Mounteneer:
                    return new Mounteneer();
                case TraitsType.Robust:
                    return null;
                case TraitsType.Slow:
                    return new Slow(trait.value);
                case TraitsType.Strong:
                    return new Strong();
                case TraitsType.Swimmer:
                    return new Swimmer();
                case TraitsType.Vengeful:
                    return null;
                case TraitsType.Weak:
                    return new Weak();
                case TraitsType.Lucky:
                    return new Lucky();
                case TraitsType.Berseker:
                    return new Berseker();
                case TraitsType.StinkImmunity:
                    return new StinkImmunity();
                case TraitsType.BleedingImmunity:
                    return new BleedingImmunity();
                case TraitsType.StunImmunity:
                    return new StunImmunity();
                case TraitsType.CrippleImmunity:
                    return new CrippleImmunity();
                case TraitsType.HackingImmunity:
                    return new HackingImmunity();
                case TraitsType.TickSkinned:
                    return new TickSkinned();
                case TraitsType.SecondWind:
                    return new SecondWind();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tests the runtime type in a fixed order and copies the trait's own Value; a null trait
        /// fails every is test and falls through to null.
        /// </summary>
        public static TraitsDedicated GenerateDedicated(ITrait trait)
        {
            if (trait is Athletic) return new TraitsDedicated() { traitsType = TraitsType.Athletic, value = trait.Value };
            if (trait is BadEyesight) return new TraitsDedicated() { traitsType = TraitsType.BadEyesight, value = trait.Value };
            if (trait is Bloodlust) return new TraitsDedicated() { traitsType = TraitsType.Bloodlust, value = trait.Value };
            if (trait is Brave) return new TraitsDedicated() { traitsType = TraitsType.Brave, value = trait.Value };
            if (trait is Coward) return new TraitsDedicated() { traitsType = TraitsType.Coward, value = trait.Value };
            if (trait is Evasive) return new TraitsDedicated() { traitsType = TraitsType.Evasive, value = trait.Value };
            if (trait is Fast) return new TraitsDedicated() { traitsType = TraitsType.Fast, value = trait.Value };
            if (trait is GoodEyesight) return new TraitsDedicated() { traitsType = TraitsType.GoodEyesight, value = trait.Value };
            if (trait is HitAndRun) return new TraitsDedicated() { traitsType = TraitsType.HitAndRun, value = trait.Value };
            if (trait is Immobile) return new TraitsDedicated() { traitsType = TraitsType.Immobile, value = trait.Value };
            if (trait is Mounteneer) return new TraitsDedicated() { traitsType = TraitsType.Mounteneer, value = trait.Value };
            if (trait is Slow) return new TraitsDedicated() { traitsType = TraitsType.Slow, value = trait.Value };
            if (trait is Strong) return new TraitsDedicated() { traitsType = TraitsType.Strong, value = trait.Value };
            if (trait is Swimmer) return new TraitsDedicated() { traitsType = TraitsType.Swimmer, value = trait.Value };
            if (trait is Weak) return new TraitsDedicated() { traitsType = TraitsType.Weak, value = trait.Value };
            if (trait is Lucky) return new TraitsDedicated() { traitsType = TraitsType.Lucky, value = trait.Value };
            if (trait is Berseker) return new TraitsDedicated() { traitsType = TraitsType.Berseker, value = trait.Value };
            if (trait is StinkImmunity) return new TraitsDedicated() { traitsType = TraitsType.StinkImmunity, value = trait.Value };
            if (trait is BleedingImmunity) return new TraitsDedicated() { traitsType = TraitsType.BleedingImmunity, value = trait.Value };
            if (trait is StunImmunity) return new TraitsDedicated() { traitsType = TraitsType.StunImmunity, value = trait.Value };
            if (trait is CrippleImmunity) return new TraitsDedicated() { traitsType = TraitsType.CrippleImmunity, value = trait.Value };
            if (trait is HackingImmunity) return new TraitsDedicated() { traitsType = TraitsType.HackingImmunity, value = trait.Value };
            // TickSkinned, SecondWind and any unlisted trait reach this line as well, so Generate
            // can create traits that become null here, and ToDedicated then drops them.
            return null;
        }
    }
}
