/*
 * Booster pairing a melee damage value with a health-point reduction, tagged
 * MeleeDamageWithHealthReductionBoost. Its constructor takes no turn count and always gives the
 * base 1. After the hit animation, ApplyEffectsOnHit applies one combined effect to the owner's
 * node and then raises onActionFinished.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class MeleeDamageWithHealthReductionBoost : Booster
    {
        private readonly int _damage;
        private readonly int _reductionHealthPoints;

        public override string Name => "MeleeDamageWithHealthReductionBoost";

        public MeleeDamageWithHealthReductionBoost(int damage, int reductionHealthPoints, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(1, animationUnitSetup, observableItem, isTemporarily)
        {
            this._damage = damage;
            this._reductionHealthPoints = reductionHealthPoints;
            BoosterType = InventoryType.MeleeDamageWithHealthReductionBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            // A literal 1 is passed as the last argument where most boosters pass TotalAttacks.
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectMeleeDamageWithHealthReduction(_damage, _reductionHealthPoints, 1));
            
            onActionFinished?.Invoke();
        }
    }
}
