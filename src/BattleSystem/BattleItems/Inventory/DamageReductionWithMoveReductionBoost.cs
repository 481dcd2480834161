/*
 * Booster pairing a damage value with a move-point reduction, tagged
 * DamageReductionWithMoveReductionBoost. After the hit animation, ApplyEffectsOnHit applies one
 * ActionEffectDamageReductionWithMoveReduction carrying both values and TotalAttacks to the
 * owner's node, then raises onActionFinished. turnCount reaches the base unchanged, whereas the
 * health variant of this pairing fixes it at 1.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class DamageReductionWithMoveReductionBoost : Booster
    {
        private readonly int _damage;
        private readonly int _reductionMovePoints;

        public override string Name => "DamageReductionWithMoveReductionBoost";

        public DamageReductionWithMoveReductionBoost(int damage, int reductionMovePoints, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            this._damage = damage;
            this._reductionMovePoints = reductionMovePoints;
            BoosterType = InventoryType.DamageReductionWithMoveReductionBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectDamageReductionWithMoveReduction(_damage, _reductionMovePoints, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
