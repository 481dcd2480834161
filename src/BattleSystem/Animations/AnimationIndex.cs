/*
 * Numeric animation slots with explicit values. 1, 6 and 7 are unassigned, and the four unnumbered
 * members after PropsAction continue the count, so IdleToCrouch is 17 and Resurrect is 20.
 */
namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public enum AnimationIndex
    {
        EmptyHandsIdle = 0,
        EmptyHandsWalk = 2,
        EmptyHandsReact = 3,
        HitDefault = 4,
        EmptyHandsHitSpecial = 5,
        DrawWeapon = 8,
        ReturnWeapon = 9,
        WithWeaponIdle = 10,
        WithWeaponWalk = 11,
        WithWeaponReact = 12,
        WithWeaponHitDefault = 13,
        WithWeaponHitSpecial = 14,
        Death = 15,
        PropsAction = 16,
        IdleToCrouch,
        IdleCrouchState,
        CrouchToIdle,
        Resurrect
    }
}
