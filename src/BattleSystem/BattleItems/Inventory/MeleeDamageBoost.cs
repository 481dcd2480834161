/*
 * Booster holding a melee damage value, tagged MeleeDamageBoost. Once the hit animation has
 * finished, ApplyEffectsOnHit applies an ActionEffectMeleeDamage with that value and TotalAttacks
 * to the owner's own node, then raises onActionFinished to end the action.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class MeleeDamageBoost : Booster
    {
        private int _damage;

        public override string Name => "MeleeDamageBoost";

        public MeleeDamageBoost(int damage, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            _damage = damage;
            BoosterType = InventoryType.MeleeDamageBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectMeleeDamage(_damage, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
