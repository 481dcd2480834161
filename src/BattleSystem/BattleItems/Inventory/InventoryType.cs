/*
 * Inventory item categories. None sits at 10, so an unset field of this type reads as Weapon (0),
 * not None.
 */
namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
  public enum InventoryType
  {
    Weapon,
    MovementBoost,
    HealthBoost,
    MeleeDamageBoost,
    MeleeDamageReductionBoost,
    DamageReductionBoost,
    HealthWithMoveReductionBoost,
    MeleeDamageWithHealthReductionBoost,
    MeleeDamageWithMoveReductionBoost,
    DamageReductionWithMoveReductionBoost,
    None,
    hobobouncer
  }
}
