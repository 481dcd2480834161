/*
 * Booster holding a health-point amount, tagged HealthBoost. After the hit animation,
 * ApplyEffectsOnHit applies an ActionEffectHealth built from that amount alone to the owner's
 * node, then raises onActionFinished; unlike most boosters it gives its effect no TotalAttacks
 * value.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.Inventory
{
    public class HealthBoost : Booster
    {
        private readonly int _healthPoints;

        public override string Name => "HealthBoost";

        public HealthBoost(int healthPoints, int turnCount, AnimationUnitSetup animationUnitSetup, ObservableItem observableItem, bool isTemporarily = false) : base(turnCount, animationUnitSetup, observableItem, isTemporarily)
        {
            BoosterType = InventoryType.HealthBoost;
            _healthPoints = healthPoints;
        }

        public override void ApplyEffectsOnHit()
        {
            ApplyEffect(_owner, _owner.currentNode, new ActionEffectHealth(_healthPoints));
            
            onActionFinished?.Invoke();
        }
    }
}
