/*
 * Identifies attack actions by kind. Every member carries an explicit value, 0 to 33 without gaps,
 * so adding or reordering members does not renumber existing ones.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    /// <summary>
    /// Push (4) and Pull (5) share their numbers with the like-named MoveActionType members, but
    /// the two enums are distinct types and do not convert implicitly.
    /// </summary>
    public enum AttackActionType
    {
        Melee = 0,
        Range = 1,
        Cripple = 2,
        Stun = 3,
        Push = 4,
        Pull = 5,
        Taunt = 6,
        Overwatch = 7,
        HitAndPull = 8,
        WarChant = 9,
        RingMelee = 10,
        HollyWater = 11,
        Blessing = 12,
        Shotgun = 13,
        Anathema = 14,
        DogMelee = 15,
        BleedingMelee = 16,
        LifestealMelee = 17,
        RayGun = 18,
        UnderWaterMelee = 19,
        Hack = 20,
        Detonation = 21,
        HitAndPush = 22,
        Stink = 23,
        CrippleAndStun = 24,
        Clone = 25,
        BleedRange = 26, 
        SwordElectric = 27,
        CanRange = 28,
        DiegoBuff1 = 29,
        DiegoBuff2 = 30,
        Fireball = 31,
        WildStrikes = 32,
        Charge = 33
    }
}
