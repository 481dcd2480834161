/*
 * Booster pairing a melee damage value with a move-point reduction, tagged
 * MeleeDamageWithMoveReductionBoost. The given turnCount goes to the base unchanged. After the hit
 * animation, ApplyEffectsOnHit applies one ActionEffectMeleeDamageWithMoveReduction carrying both
 * values and TotalAttacks to the owner's node, then raises onActionFinished to end the action.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class MeleeDamageWithMoveReductionBoost : Booster
    {
        private readonly int _damage;
        private readonly int _reductionMovePoints;

        public override string Name => "MeleeDamageWithMoveReductionBoost";

        public MeleeDamageWithMoveReductionBoost(int damage, int reductionMovePoints, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            this._damage = damage;
            this._reductionMovePoints = reductionMovePoints;
            BoosterType = InventoryType.MeleeDamageWithMoveReductionBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectMeleeDamageWithMoveReduction(_damage, _reductionMovePoints, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
