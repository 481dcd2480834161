/*
 * Trait kinds numbered implicitly from 0 (Swimmer) to 26 (SecondWind), so inserting a member
 * mid-list shifts later values. IUnit looks traits up by ITrait type, not by this enum.
 */
namespace VeldeFen.Highwater.BattleSystem.Traits
{
    public enum TraitsType
    {
        Swimmer,
        Slow,
        Fast,
        Athletic,
        Immobile,
        Mounteneer,
        Coward,
        Brave,
        Weak,
        Strong,
        Fragile,
        Robust,
        BadEyesight,
        GoodEyesight,
        Evasive,
        Vengeful,
        Bloodlust,
        HitAndRun,
        Lucky,
        Berseker,
        StinkImmunity,
        BleedingImmunity,
        StunImmunity,
        CrippleImmunity,
        HackingImmunity,
        TickSkinned,
        SecondWind
    }
}
