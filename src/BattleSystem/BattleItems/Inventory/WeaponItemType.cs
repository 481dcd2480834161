/*
 * Weapon kinds numbered implicitly from None (0) to Fist (31), so an unset field is None and
 * inserting a member mid-list shifts every later value.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
  public enum WeaponItemType
  {
    None,
    Knife,
    Oar,
    Ak47,
    Camera,
    Crowbar,
    Harpoon,
    FishingRod,
    ModernRiffle,
    Wrench,
    Axe,
    HuntingRifle,
    Shotgun,
    Shield,
    MeatChopper,
    AutomaticRifle,
    BurningReel,
    Can,
    Shiv,
    Crossbow,
    Hatchet,
    NailGun,
    Katana,
    SwordElectric,
    Crouch,
    Minigun,
    SmallAK47,
    RayGun,
    StunGun,
    Fireball,
    FryingPan,
    Fist
  }
    }
