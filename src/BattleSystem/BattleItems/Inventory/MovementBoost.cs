/*
 * Booster holding a move-point amount, tagged MovementBoost. Once the hit animation has finished,
 * ApplyEffectsOnHit applies an ActionEffectMove built from that amount and the inherited
 * TotalAttacks to the owner's own node, then raises onActionFinished to end the action.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class MovementBoost : Booster
    {
        private readonly int _movePoints;
        public override string Name => "MovementBoost";

        public MovementBoost(int movePoints, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            BoosterType = InventoryType.MovementBoost;
            _movePoints = movePoints;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectMove(_movePoints, TotalAttacks));
            
            onActionFinished?.Invoke();
        }
    }
}
