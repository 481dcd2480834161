/*
 * Booster holding a damage value, tagged MeleeDamageReductionBoost. Once the hit animation has
 * finished, ApplyEffectsOnHit applies an ActionEffectMeleeDamageReductionBooster built from that
 * value and the inherited TotalAttacks to the owner's own node, then raises onActionFinished to
 * end the action.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class MeleeDamageReductionBoost : Booster
    {
        private int _damage;

        public override string Name => "MeleeDamageReductionBoost";

        public MeleeDamageReductionBoost(int damage, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            _damage = damage;
            BoosterType = InventoryType.MeleeDamageReductionBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectMeleeDamageReductionBooster(_damage, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
