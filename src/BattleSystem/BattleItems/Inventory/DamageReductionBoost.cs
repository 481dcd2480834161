/*
 * Booster that stores a damage value and tags itself DamageReductionBoost. When the base animation
 * flow finishes, ApplyEffectsOnHit applies an ActionEffectDamageReduction, built from that value
 * and the inherited TotalAttacks, to the owner's own node. It then raises onActionFinished so the
 * action can end.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class DamageReductionBoost : Booster
    {
        private int _damage;

        public override string Name => "DamageReductionBoost";

        public DamageReductionBoost(int damage, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            _damage = damage;
            BoosterType = InventoryType.DamageReductionBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectDamageReduction(_damage, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
