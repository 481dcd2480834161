/*
 * Booster combining a health gain with a move-point reduction, tagged
 * HealthWithMoveReductionBoost. After the hit animation, ApplyEffectsOnHit applies one
 * ActionEffectHealthWithMoveReduction with both values and TotalAttacks to the owner's node, then
 * raises onActionFinished.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class HealthWithMoveReductionBoost : Booster
    {
        private readonly int _healthPoints;
        private readonly int _reductionMovePoints;

        public override string Name => "HealthWithMoveReductionBoost";

        /// <summary>
        /// Takes no turnCount; the base always receives a turn count of 1.
        /// </summary>
        public HealthWithMoveReductionBoost(int healthPoints, int reductionMovePoints, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(1, animationUnitSetup, observableItem, isTemporarily)
        {
            _healthPoints = healthPoints;
            _reductionMovePoints = reductionMovePoints;
            BoosterType = InventoryType.HealthWithMoveReductionBoost;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode,new ActionEffectHealthWithMoveReduction(_healthPoints, _reductionMovePoints, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
