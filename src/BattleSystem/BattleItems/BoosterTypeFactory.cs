/*
 * Factory that turns an inventory booster type into its AttackItemAction. Each branch builds a
 * fresh animation setup using the Booster clip and passes on only the numeric parameters that
 * booster uses. Any inventory type without a case returns null, so callers must check the result
 * before use.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public static class BoosterTypeFactory
    {
        /// <summary>
        /// Optional values default to zero amounts and a one-turn duration; each case reads only
        /// the values it needs, and the rest are ignored.
        /// </summary>
        public static AttackItemAction CreateBooster(
            InventoryType inventoryType, ObservableItem observableItem, int healthPoints = 0,
            int movePoints = 0, int damage = 0, int turnCount = 1)
        {
            switch (inventoryType)
            {
                case InventoryType.MovementBoost:
                    // Single-effect boosters take one amount plus turnCount; MovementBoost uses
                    // movePoints.
                    return new MovementBoost(movePoints, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.HealthBoost:
                    return new HealthBoost(healthPoints, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.MeleeDamageBoost:
                    return new MeleeDamageBoost(damage, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.DamageReductionBoost:
                    // Both damage-reduction variants read their strength from the damage
                    // parameter.
                    return new DamageReductionBoost(damage, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.MeleeDamageReductionBoost:
                    return new MeleeDamageReductionBoost(damage, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.HealthWithMoveReductionBoost:
                    // The two health-paired boosters here and below take two amounts and no
                    // turnCount, so a turnCount passed for these types is ignored.
                    return new HealthWithMoveReductionBoost(healthPoints, movePoints, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.MeleeDamageWithHealthReductionBoost:
                    return new MeleeDamageWithHealthReductionBoost(damage, healthPoints, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.MeleeDamageWithMoveReductionBoost:
                    // The move-reduction combinations take both amounts and turnCount.
                    return new MeleeDamageWithMoveReductionBoost(damage, movePoints, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                case InventoryType.DamageReductionWithMoveReductionBoost:
                    return new DamageReductionWithMoveReductionBoost(damage, movePoints, turnCount, new() { animationClipType = ItemAnimator.AnimationClipType.Booster }, observableItem);
                default:
                    // Reached for every InventoryType without a booster case.
                    return null;
            }
        }
    }
}
